// Stands in for the Tango SDK's TangoDynamicMesh (the live reconstructed mesh component).
using UnityEngine;

public class TangoDynamicMesh : MonoBehaviour
{
}
