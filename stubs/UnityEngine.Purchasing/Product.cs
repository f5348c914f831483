// Stand-in for Unity IAP's product data (UnityEngine.Purchasing: Product, ProductDefinition, ProductMetadata, ProductType):
// a product of the store as the game configured it; no prices are known here, so localizedPriceString stays empty.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }

        /// <summary>
        /// This is internal here, whereas Unity IAP makes type public.
        /// </summary>
        internal ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata()
        {
            localizedPriceString = string.Empty;
        }

        public string localizedPriceString { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        // The id of the last purchase of this product; null until it is bought.
        public string transactionID { get; internal set; }
    }
}
