// Stands in for the cloth-simulation component (MagicaCloth2) the game takes from an asset
// package. Nothing is simulated; the scripts only switch it on and off.
using UnityEngine;

namespace MagicaCloth2
{
    public class MagicaCloth : MonoBehaviour
    {
    }
}
