/*
 * Empty plain class; it is not a MonoBehaviour, so Unity never calls its Start or Update.
 */
using UnityEngine;

namespace Telvelix.Data
{
    public class TelvelixEntity
    {
        public TelvelixEntity()
        {

        }
        void Start()
        {
            
        }

        void Update()
        {

        }

    }
}
