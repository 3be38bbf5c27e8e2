/*
 * Holds two positions set in the Inspector, with no behaviour of its own.
 */
using UnityEngine;

namespace App.Game
{
    public class LayoutHelper : MonoBehaviour
    {
        public Vector3 GamePosition;
        public Vector3 FlashPosition;
    }
}
