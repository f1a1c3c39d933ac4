// A click listener stored on a prefab's Button, as Unity's persistent calls are: each clone wires its own when it wakes.
using UnityEngine;
using UnityEngine.UI;

namespace OutcastHost
{
    public class ButtonCall : MonoBehaviour
    {
        public MonoBehaviour Target;
        public string Method;

        void Awake()
        {
            MonoBehaviour target = Target;
            System.Reflection.MethodInfo method = target.GetType().GetMethod(Method);
            GetComponent<Button>().onClick.AddListener(() => method.Invoke(target, null));
        }
    }
}
