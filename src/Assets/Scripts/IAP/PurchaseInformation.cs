/*
 * Holds a completed purchase's item id and its purchase key.
 */
namespace Assets.Scripts.IAP
{
    public class PurchaseInformation
    {
        public string ItemId { get; set; }

        public string PurchaseKey { get; set; }
    }
}
