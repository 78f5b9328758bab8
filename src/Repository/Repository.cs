/*
 * Generic MongoDB store where every repository of the same T shares one collection, named after
 * T's class, in database WebsiteMVC.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System.Threading.Tasks;

namespace WebsiteMVC.Repository
{
    public class Repository<T>
    {
        protected static readonly IMongoCollection<T> collection = new MongoClient().GetDatabase("WebsiteMVC").GetCollection<T>(typeof(T).Name);

        public Task Add(T item)
        {
            return collection.InsertOneAsync(item);
        }

        public Task Update(T item)
        {
            // Replaces the whole document whose _id equals the item's serialized _id; if none
            // matches, nothing changes.
            return collection.ReplaceOneAsync(new BsonDocument("_id", item.ToBsonDocument()["_id"]), item);
        }
    }
}
