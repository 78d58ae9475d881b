using System;

namespace Assets.Scripts.IAP
{
    /// <summary>
    /// Hands on the native store's replies, each as the plain message the store sent.
    /// </summary>
    public interface IAppPurchaseManager
    {
        event Action<string> OnInitializationComplete;

        event Action<string> OnPurchaseComplete;
    }
}
