using System;
using UnityEngine;

namespace Assets.Scripts.IAP
{
    /// <summary>
    /// Receives the native store's replies as Unity messages on this object, kept across scenes,
    /// and credits the coins of a paid coin pack.
    /// </summary>
    public class IAPManager : MonoBehaviour, IAppPurchaseManager
    {
        /// <summary>
        /// The coin packs that ShopWindowControl buys; each id ends with its number of coins.
        /// </summary>
        private static readonly string[] CoinPacks =
        {
            "com.pririrex.findslender.money100",
            "com.pririrex.findslender.money300",
            "com.pririrex.findslender.money700",
            "com.pririrex.findslender.money1500",
            "com.pririrex.findslender.money4500"
        };

        public static IAppPurchase PurchaseManager { get; private set; }

        public event Action<string> OnInitializationComplete;

        public event Action<string> OnPurchaseComplete;

        void Awake()
        {
            DontDestroyOnLoad(this);
            name = typeof(IAPManager).Name;
            PurchaseManager = new iOSAppPurchase(this);
            PurchaseManager.OnItemPurchased += Credit;
        }

        void Start()
        {
            PurchaseManager.Initialize(CoinPacks);
        }

        private void Credit(PurchaseInformation purchase)
        {
            string id = purchase.ItemId;
            PlayerInformation.SharedInformation.Money += int.Parse(id.Substring(id.LastIndexOf("money") + "money".Length));
            PlayerInformation.SharedInformation.Save(true);
        }

        private void InitializationComplete(string message)
        {
            if (OnInitializationComplete != null)
            {
                OnInitializationComplete(message);
            }
        }

        private void PurchaseComplete(string message)
        {
            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(message);
            }
        }
    }
}
