namespace CyroNor.PRIVERIO
{
}
