// Stand-in for Unity IAP (UnityEngine.Purchasing): ProductCollection, the store's products by id.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductCollection
    {
        private readonly Dictionary<string, Product> _byId = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition definition in definitions)
                _byId[definition.id] = new Product(definition);
        }

        public Product WithID(string id)
        {
            return id != null && _byId.TryGetValue(id, out Product product) ? product : null;
        }
    }
}
