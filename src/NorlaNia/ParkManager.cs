/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace NorlaNia
{
    public class ParkManager : MonoBehaviour
    {
        
    }
    
}
