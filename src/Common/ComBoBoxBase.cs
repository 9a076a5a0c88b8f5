/*
 * Holds an integer ID with its description text as one selectable item.
 */
namespace MotorSupport.Common
{
    public class ComboBoxBase
    {
        public int Id { set; get; }
        public string Description { set; get; }
    }
}
