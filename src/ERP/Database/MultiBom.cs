/*
 * A multi-BOM: a code plus the components that each name one BOM and a ratio.
 */
namespace ERP.Database
{
    public class MultiBom
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public bool IsDeleted { get; set; }

        public List<MultiBomComponent> MultiBomComponents { get; set; } = new List<MultiBomComponent>();
    }
}
