using UnityEngine;

// The environment viewer's on-screen log: headless, the log goes to the console.
public class OnScreenLog : MonoBehaviour
{
}
