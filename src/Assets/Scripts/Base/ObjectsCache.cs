using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Base
{
    /// <summary>
    /// A pool of objects by name that lives across scenes. A pooled object is free while it is
    /// inactive.
    /// </summary>
    public class ObjectsCache : MonoBehaviour
    {
        private static ObjectsCache _sharedObjectsCache;

        private readonly List<GameObject> _objects = new List<GameObject>();

        public static ObjectsCache SharedObjectsCache
        {
            get
            {
                if (_sharedObjectsCache == null)
                {
                    var go = new GameObject(typeof(ObjectsCache).Name);
                    DontDestroyOnLoad(go);
                    _sharedObjectsCache = go.AddComponent<ObjectsCache>();
                }

                return _sharedObjectsCache;
            }
        }

        /// <summary>
        /// Makes count free objects named name.
        /// </summary>
        public GameObject[] InitObjects(string name, int count)
        {
            var objects = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                objects[i] = CreateObject(name);
                objects[i].SetActive(false);
            }
            return objects;
        }

        /// <summary>
        /// Gives a free object of that name, made when none is free.
        /// </summary>
        public GameObject GetGameObject(string name)
        {
            _objects.RemoveAll(o => o == null);
            var go = _objects.Find(o => o.name == name && !o.activeSelf) ?? CreateObject(name);
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Gives the object back to the pool after delay seconds, then calls onDone.
        /// </summary>
        public void DisableObject(GameObject go, float delay, Action onDone)
        {
            StartCoroutine(CoroutineHelper.PauseDo(() =>
            {
                if (go != null)
                {
                    go.SetActive(false);
                    go.transform.parent = transform;
                }
                if (onDone != null)
                {
                    onDone();
                }
            }, delay));
        }

        private GameObject CreateObject(string name)
        {
            var go = new GameObject(name);
            go.transform.parent = transform;
            _objects.Add(go);
            return go;
        }
    }
}
