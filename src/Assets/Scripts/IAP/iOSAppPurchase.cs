/*
 * Connects in-app purchasing to native iOS functions and turns their string replies into typed
 * events. Requests go out through the three extern calls. Replies come back as strings through the
 * manager's events, which the constructor subscribes to, and are parsed into item and purchase
 * records. An initialization reply is a list of records separated by "##", each
 * "id:price:title:description". A purchase reply is "Error:text", "itemId:key" or a bare item id.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;
using System.Text;

namespace Assets.Scripts.IAP
{
    public class iOSAppPurchase : IAppPurchase
    {
        private IAppPurchaseManager _purchaseManager;
        private bool isInitialized;

        /// <summary>
        /// Replies reach this object only through these subscriptions, so the manager must be
        /// passed in before any request is sent.
        /// </summary>
        public iOSAppPurchase(IAppPurchaseManager manager)
        {
            _purchaseManager = manager;
            _purchaseManager.OnInitializationComplete += InitializationComplete;
            _purchaseManager.OnPurchaseComplete += PurchaseComplete;
        }

        #region IAppPurchase implementation

        public event Action<ItemInformation[]> OnInitializationComplete;

        public event Action<string> OnInitializationError;

        public event Action<PurchaseInformation> OnItemPurchased;

        public event Action OnItemPurchasingCancel;

        public event Action<string> OnItemPurchasingError;

        public ItemInformation[] Items { get; set; }

        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
            set
            {
                isInitialized = value;
            }
        }

        #endregion

        #region ИОС методы
        /// <summary>
        /// With "__Internal" the function is resolved from the app binary itself, so these calls
        /// need the native code linked into the build.
        /// </summary>
        [DllImport("__Internal")]
        public static extern void _Init(string message);

        [DllImport("__Internal")]
        public static extern void _Restore();

        [DllImport("__Internal")]
        public static extern void _Buy(string message);

        #endregion

        #region Обработка ответа
        /// <summary>
        /// For example, "a:0.99:Sword:Sharp##b:1.99:Shield:Tough" gives two items. Empty records
        /// between separators are dropped, a record with fewer than four colon fields throws, and
        /// text after a fourth colon is ignored. Items and IsInitialized are set before the event
        /// fires so handlers can read them.
        /// </summary>
        private void InitializationComplete(string message)
        {
            string[] separators = new string[] { "##" };
            string[] items = message.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            int count = items.Length;
            ItemInformation[] information = new ItemInformation[count];
            int itemCount = 0;
            foreach (string item in items)
            {
                string[] args = item.Split(':');
                information[itemCount] = new ItemInformation()
                {
                    Id = args[0],
                    Price = args[1],
                    Title = args[2],
                    Description = args[3]
                };
                itemCount++;
            }

            Items = information;
            isInitialized = true;
            if (OnInitializationComplete != null)
            {
                OnInitializationComplete(information);
            }
        }

        /// <summary>
        /// For example, "Error:Timeout" raises the error event with "Timeout", "sku1:abc" raises a
        /// purchase with key "abc", and "sku1" raises a purchase with an empty key. Only the first
        /// two fields are read.
        /// </summary>
        private void PurchaseComplete(string message)
        {
            string[] args = message.Split(new char[] { ':' });

            if (args.Length > 1)
            {
                // An error reply never becomes a purchase, even with no error listener.
                if (args[0] == "Error")
                {
                    if (OnItemPurchasingError != null)
                    {
                        OnItemPurchasingError(args[1]);
                    }
                }
                else if (OnItemPurchased != null)
                {
                    OnItemPurchased(new PurchaseInformation()
                    {
                        ItemId = args[0],
                        PurchaseKey = args[1]
                    });
                }
            }
            else if (OnItemPurchased != null)
            {
                OnItemPurchased(new PurchaseInformation()
                {
                    ItemId = args[0],
                    PurchaseKey = string.Empty
                });
            }
        }
        #endregion

        #region Вызов ИOС методов

        /// <summary>
        /// Joins the ids with colons: {"a","b"} builds "a:b:", and dropping the last character
        /// leaves "a:b". At least one id is needed, because with none Remove gets index -1 and
        /// throws.
        /// </summary>
        public void Initialize(string[] ids)
        {
            var builder = new StringBuilder();

            foreach (var id in ids)
            {
                builder.AppendFormat("{0}:", id);
            }
            builder.Remove(builder.Length - 1, 1);
            var result = builder.ToString();
            _Init(result);
        }

        public void RestorePurchases()
        {
            _Restore();
        }

        public void Buy(string id)
        {
            _Buy(id);
        }
        #endregion
    }
}
