// Stand-in for the Google Analytics Android plugin's component: the game only holds a reference to it.
using UnityEngine;

public class GoogleAnalyticsAndroidV4 : MonoBehaviour
{
}
