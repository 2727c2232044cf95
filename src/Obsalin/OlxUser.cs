namespace Obsalin
{
    /// <summary>
    /// Class OLX User
    /// </summary>
    public class OlxUser
    {
        /// <summary>
        /// Null until set; the only content is the nested user data.
        /// </summary>
        public OlxUserData data { get; set; }
    }
}
