using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Base
{
    public static class CoroutineHelper
    {
        /// <summary>
        /// Waits the given seconds, then acts.
        /// </summary>
        public static IEnumerator PauseDo(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}
