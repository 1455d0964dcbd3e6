/*
 * Pairs a display name with a color code string.
 */
namespace MELTALIX.Search.WPF.Models
{
    public class ColorModel
    {
        public string Name { get; set; }
        public string ColorCode { get; set; }
    }
}
