// Stand-in for the game engine (Unity): behaviours, and a coroutine runner that runs a routine
// to its end at once, nested routines in place; a WaitForSeconds does not really wait.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator nested)
                {
                    StartCoroutine(nested);
                }
            }
        }
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
        }
    }
}
