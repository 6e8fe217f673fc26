/*
 * Singleton that logs, then raises OnChargeQueryEnd so listeners learn that a charge query has
 * ended.
 */
using UnityEngine;
using UnityEngine.Events;

public class ChargeManager : MonoSingleton<ChargeManager> {
    public UnityEvent OnChargeQueryEnd = new UnityEvent();

    //充值查询结束
    public void ChargeQueryEnd() {
        Debug.Log("ChargeQueryEnd");
        OnChargeQueryEnd.Invoke();
    }
}
