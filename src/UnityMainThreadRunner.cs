/*
 * Queues actions from any thread and runs them on the Unity main thread during Update. Run adds to
 * a locked list, and each Update moves the queued actions into a second list under that lock, then
 * runs them outside it. Any exception is logged so one failure does not stop the rest. An instance
 * must have run Awake before Run or RunCoroutine is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadRunner : MonoBehaviour
{
    private static UnityMainThreadRunner _instance = null;
    
    private static UnityMainThreadRunner Instance => _instance;

    private readonly List<Action> _actions = new List<Action>();
    
    private readonly List<Action> _actionRunningThisUpdate = new List<Action>();
    
    public static void Run(Action actionToRun)
    {
        if (actionToRun == null)
            return;
        
        lock ((Instance)._actions)
        {
            Instance._actions.Add(actionToRun);
        }
    }
    
    public static void RunCoroutine(IEnumerator coroutine)
    {
        // The coroutine runs on the singleton's GameObject and stops if that object is disabled or
        // destroyed.
        Instance.StartCoroutine(coroutine);
    }

    private void Awake()
    {
        if (_instance != null)
        {
            // Only this component is destroyed, not its GameObject, so the first runner stays the
            // sole instance.
            Destroy(this);
            return;
        }

        _instance = this;
    }

    private void Update()
    {
        lock ((_actions))
        {
            // Moving the actions keeps the lock short, and actions queued while this batch runs
            // wait for the next frame.
            _actionRunningThisUpdate.AddRange(_actions);
            _actions.Clear();
        }
        
        for (int i = 0; i < _actionRunningThisUpdate.Count; i++)
        {
            try
            {
                _actionRunningThisUpdate[i]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        _actionRunningThisUpdate.Clear();
    }
}
