// Stand-in for the host platform's collection helpers (not available here).
namespace RallavikSystems.Em2s
{
    public static class CollectionHelper
    {
        /// <summary>Adds every item to the collection.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
