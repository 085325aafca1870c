// Stands in for Google VR's GvrHead (the component that follows the head pose).
using UnityEngine;

public class GvrHead : MonoBehaviour
{
}
