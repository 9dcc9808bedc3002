// Stand-in for Unity IAP (UnityEngine.Purchasing): ConfigurationBuilder, the list of products to sell.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        private ConfigurationBuilder()
        {
        }

        public bool useCloudCatalog { get; set; }

        internal List<ProductDefinition> Products { get; } = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        // A product id added twice is kept once.
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!Products.Exists(p => p.id == id))
                Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }
}
