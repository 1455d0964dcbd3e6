/*
 * Gives four string criteria value equality, so instances with the same fields compare and hash as
 * equal.
 */
namespace MELTALIX.Search.WPF.Models
{
    /// <summary>
    /// Integrity reid data structure.
    /// </summary>
    public class ReidSearchCriteriaModel
    {
        public string CameraID { get; set; } = string.Empty;
        public string ObjectID { get; set; } = string.Empty;
        public string ObjectThumbnail { get; set; } = string.Empty;
        public string FaceThumbnail { get; set; } = string.Empty;

        public override bool Equals(object obj)
        {
            // Null or any other type becomes null through as, so Equals returns false.
            var other = obj as ReidSearchCriteriaModel;

            return other != null &&
                   this.CameraID == other.CameraID &&
                   this.ObjectID == other.ObjectID &&
                   this.ObjectThumbnail == other.ObjectThumbnail &&
                   this.FaceThumbnail == other.FaceThumbnail;
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares, so equal instances hash alike;
            // swapping values between fields leaves the XOR unchanged.
            return this.CameraID.GetHashCode() ^
                   this.ObjectID.GetHashCode() ^
                   this.ObjectThumbnail.GetHashCode() ^
                   this.FaceThumbnail.GetHashCode();
        }
    }
}
