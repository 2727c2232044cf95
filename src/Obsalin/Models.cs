using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Obsalin
{
    public class Lead { }
    public class LeadTarget { }
    public class Log { }
    public class OlxUserData { }
}

namespace Obsalin.Models
{
    public static class ScrapeMethod
    {
        public const string SCRAPE_SHOW = "SCRAPE_SHOW";
    }

    public class MongoProductList
    {
        public string Subject { get; set; }
        public string Data { get; set; }
    }

    public class ProductList
    {
        /// <summary>Left out of the document while unset, so a replace keeps the stored _id.</summary>
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }
        public string Subject { get; set; }
        public string Data { get; set; }
    }
}
