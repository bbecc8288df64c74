using UnityEngine;

namespace Obretia
{
    /// <summary>
    /// One place on the Ronda table: free, or holding the card of colour _l and number _n.
    /// </summary>
    public class RondaSlot : MonoBehaviour
    {
        public bool _free = true;
        public string _l;
        public string _n;
    }
}
