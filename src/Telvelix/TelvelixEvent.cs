/*
 * Component that holds a serialized receiver target: a GameObject, one of its components, a method
 * name and parameter names. Parameter types are kept only at runtime and are not serialized.
 */
using System.Xml.Serialization;
using System;
using UnityEngine.UI;
using UnityEngine;

namespace Telvelix
{
    [AddComponentMenu("Telvelix/Event")]
    public class TelvelixEvent : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_ReceiveObject;
        [SerializeField]
        private Component m_ReceiveComponent;
        [SerializeField]
        private string m_ReceiveMethodName;
        [SerializeField]
        private string[] m_ReceiveParamNames;
        private Type[] m_ReceiveParamTypes;

        public GameObject ReceiveObject
        {
            get { return m_ReceiveObject; }
            // Changing the object moves an existing component choice to the same component type on
            // the new object; the choice becomes null if that type is absent.
            set
            {
                if (m_ReceiveObject != value)
                {
                    m_ReceiveObject = value;
                    if (m_ReceiveObject && ReceiveComponent)
                    {
                        ReceiveComponent = m_ReceiveObject.GetComponent(ReceiveComponent.GetType());
                    }
                }
            }
        }

        public Component ReceiveComponent
        {
            get { return m_ReceiveComponent; }
            // Assigns only when the value differs.
            set
            {
                if (m_ReceiveComponent != value)
                {
                    m_ReceiveComponent = value;
                    if (m_ReceiveComponent && !string.IsNullOrEmpty(m_ReceiveMethodName))
                    {

                    }
                }
            }
        }
    }
}
