// Stand-in for the Unity engine: only the members the game's code calls. The player loop is not
// rebuilt: StartCoroutine runs the routine to its end at once, sleeping through each WaitForSeconds.
using System;
using System.Collections;
using System.Threading;

namespace UnityEngine {
    public class MonoBehaviour {
        public void StartCoroutine(IEnumerator routine) {
            while (routine.MoveNext()) {
                if (routine.Current is WaitForSeconds wait) {
                    // Sleeps in real time, whereas Unity's WaitForSeconds counts scaled game time.
                    Thread.Sleep(TimeSpan.FromSeconds(wait.seconds));
                }
            }
        }
    }

    public class WaitForSeconds {
        public readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class GameObject {
        public string name;

        public GameObject(string name) {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new() {
            // Unlike Unity, the new component is not attached to this GameObject; a detached
            // instance is returned.
            return new T();
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }

    public static class Random {
        public static int Range(int min, int max) {
            return System.Random.Shared.Next(min, max);
        }
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        private UnityAction calls;

        public void AddListener(UnityAction call) {
            calls += call;
        }

        public void Invoke() {
            if (calls != null) calls();
        }
    }
}

namespace UnityEngine.Networking { }

namespace UnityEngine.SceneManagement { }
