/*
 * A BOM, found by its Id from MultiBomComponent.BomId and shown by its Code.
 */
namespace ERP.Database
{
    public class Bom
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public bool IsDeleted { get; set; }
    }
}
