// Stands in for the MediaPlayerProgressBar component (EasyMovieTexture's seek bar).
using UnityEngine;

public class MediaPlayerProgressBar : MonoBehaviour
{
}
