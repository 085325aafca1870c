using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs work handed in from any thread (worker threads, Java callbacks) on Unity's main thread.
/// A task queued during frame N is moved to the ready list in N's LateUpdate and runs in a later
/// frame's Update, never inside the caller. The one instance lives on its own GameObject that
/// survives scene loads.
/// </summary>
public class MainThreadDispatcher : MonoBehaviour
{
	public delegate void DispatchTask();

	/// <summary>
	/// How many EnqueueSlow tasks run per frame.
	/// </summary>
	private const int SLOW_TASKS_PER_FRAME = 3;

	public static MainThreadDispatcher instance { get; private set; }

	private readonly object _lock = new object();

	private Queue<DispatchTask> _pending = new Queue<DispatchTask>();
	private Queue<DispatchTask> _pendingSlow = new Queue<DispatchTask>();

	// Touched only on the main thread.
	private Queue<DispatchTask> _ready = new Queue<DispatchTask>();
	private Queue<DispatchTask> _readySlow = new Queue<DispatchTask>();

	/// <summary>
	/// Creates the dispatcher once. Later calls (Bootstrapper runs again after each LoadScene(0))
	/// keep the existing one and its queue.
	/// </summary>
	public static void Initialize()
	{
		if (instance != null)
		{
			return;
		}

		GameObject dispatcherObject = new GameObject("MainThreadDispatcher");
		DontDestroyOnLoad(dispatcherObject);
		instance = dispatcherObject.AddComponent<MainThreadDispatcher>();
	}

	/// <summary>
	/// The returned runnable may be run by Java on any thread. It only queues the action.
	/// </summary>
	public static AndroidJavaRunnable GetAndroidRunnable(Action action)
	{
		return new AndroidJavaRunnable(() => instance.Enqueue(() => action()));
	}

	/// <summary>
	/// Safe from any thread. Tasks run in the order they were queued.
	/// </summary>
	public void Enqueue(DispatchTask task)
	{
		lock (_lock)
		{
			_pending.Enqueue(task);
		}
	}

	/// <summary>
	/// Like Enqueue, but at most SLOW_TASKS_PER_FRAME of these run each frame, after the Enqueue
	/// tasks of that frame.
	/// </summary>
	public void EnqueueSlow(DispatchTask task)
	{
		lock (_lock)
		{
			_pendingSlow.Enqueue(task);
		}
	}

	protected void Update()
	{
		while (_ready.Count > 0)
		{
			Run(_ready.Dequeue());
		}

		for (int i = 0; i < SLOW_TASKS_PER_FRAME && _readySlow.Count > 0; i++)
		{
			Run(_readySlow.Dequeue());
		}
	}

	protected void LateUpdate()
	{
		lock (_lock)
		{
			while (_pending.Count > 0)
			{
				_ready.Enqueue(_pending.Dequeue());
			}

			while (_pendingSlow.Count > 0)
			{
				_readySlow.Enqueue(_pendingSlow.Dequeue());
			}
		}
	}

	/// <summary>
	/// A throwing task is logged, and the rest still run.
	/// </summary>
	private void Run(DispatchTask task)
	{
		try
		{
			task();
		}
		catch (Exception ex)
		{
			Debug.LogException(ex, this);
		}
	}
}
