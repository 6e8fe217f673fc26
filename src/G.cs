/*
 * Singleton that runs an action once after a delay, through a coroutine started on its own
 * GameObject.
 */
using System;
using System.Collections;
using UnityEngine;

public class G : MonoSingleton<G> {
    public void Delay(float seconds, Action action) {
        StartCoroutine(DelayRoutine(seconds, action));
    }

    private IEnumerator DelayRoutine(float seconds, Action action) {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
