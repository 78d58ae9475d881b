/*
 * Defines a store service that is initialized with product ids, then buys items or restores
 * purchases. Results, errors and cancellations arrive through the events, and the product list and
 * readiness are kept in the properties.
 */
using System;

namespace Assets.Scripts.IAP
{
    /// <summary>
    /// A platform's in-app purchase service.
    /// </summary>
    public interface IAppPurchase
    {
        event Action<ItemInformation[]> OnInitializationComplete;

        event Action<string> OnInitializationError;

        event Action<PurchaseInformation> OnItemPurchased;

        event Action OnItemPurchasingCancel;

        event Action<string> OnItemPurchasingError;

        ItemInformation[] Items { get; set; }

        bool IsInitialized { get; set; }

        void Initialize(string[] ids);

        void RestorePurchases();

        void Buy(string id);
    }
}
