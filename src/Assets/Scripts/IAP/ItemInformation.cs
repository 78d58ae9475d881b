/*
 * Holds one store product's id, price, title and description, all as text.
 */
namespace Assets.Scripts.IAP
{
    public class ItemInformation
    {
        public string Id { get; set; }

        public string Price { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }
}
