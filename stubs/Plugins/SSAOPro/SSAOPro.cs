// Stand-in for SSAOPro (SSAO Pro): see README.md.
using UnityEngine;

// A camera image effect: nothing is drawn headless.
public class SSAOPro : MonoBehaviour
{
}
