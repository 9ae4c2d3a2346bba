// Stand-in for Unity's UnityEngine.MonoBehaviour (engine core): script base with coroutines and Invoke timers.
using System;
using System.Collections;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Scheduler.Start(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var e = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            if (m_GameObject == null || !m_GameObject.activeInHierarchy) return null;
            return Scheduler.Start(this, e, methodName);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Scheduler.Stop(c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) Scheduler.Stop(c => c.m_Owner == this && c.m_Root == routine); }
        public void StopCoroutine(string methodName) => Scheduler.Stop(c => c.m_Owner == this && c.m_MethodName == methodName);
        public void StopAllCoroutines() => Scheduler.Stop(c => c.m_Owner == this);

        public void Invoke(string methodName, float time) => Scheduler.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Scheduler.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Scheduler.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Scheduler.CancelInvoke(this, methodName);
        public bool IsInvoking() => Scheduler.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Scheduler.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
