/*
 * Holds a Unity Transform and a recursive flag together as a small value type.
 */
using UnityEngine;

namespace SageInternal
{
    public struct SageMixingTransfrom
    {
        public Transform m_oTransform;
        public bool m_bRecursive;

        /// <summary>
        /// Stores both arguments as given, including a null transform.
        /// </summary>
        public SageMixingTransfrom(Transform transform, bool recursive)
        {
            this.m_oTransform = transform;
            this.m_bRecursive = recursive;
        }
    }
}
