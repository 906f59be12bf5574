// Part of the engine stand-in: the frame loop that a host (or a test) drives; it does the engine's part of a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		sealed class PendingInvoke
		{
			public MonoBehaviour m_owner;
			public string m_method;
			public float m_time;
		}

		static readonly List<MonoBehaviour> ms_behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> ms_coroutines = new List<Coroutine>();
		static readonly List<Object> ms_destroyQueue = new List<Object>();
		static readonly List<PendingInvoke> ms_invokes = new List<PendingInvoke>();
		internal static int ms_endOfFrames;

		// Set by Application.Quit.
		public static bool QuitRequested { get; internal set; }

		internal static void Register(MonoBehaviour b) => ms_behaviours.Add(b);
		internal static void Unregister(MonoBehaviour b) => ms_behaviours.Remove(b);

		internal static void QueueDestroy(Object obj)
		{
			if (!ms_destroyQueue.Contains(obj))
				ms_destroyQueue.Add(obj);
		}

		// One frame: Start for new scripts, the fixed steps (FixedUpdate), Update, the coroutines and invokes, the network
		// clients' update, LateUpdate,
		// the end-of-frame coroutines, then the objects destroyed during the frame go.
		public static void Frame(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			RunStarts();
			while (Time.NextFixedStep())
			{
				Time.ms_inFixedStep = true;
				Call("FixedUpdate");
				Time.ms_inFixedStep = false;
			}
			RunStarts();
			Call("Update");
			Resume(false);
			RunInvokes();
			Networking.NetworkClient.UpdateClients();
			Call("LateUpdate");
			ms_endOfFrames++;
			Resume(true);
			RunDestroys();
		}

		static void RunStarts()
		{
			for (int i = 0; i < ms_behaviours.Count; i++)
			{
				MonoBehaviour b = ms_behaviours[i];
				if (!b.m_started && b.m_enableSent)
				{
					b.m_started = true;
					Messages.Send(b, "Start");
				}
			}
		}

		static void Call(string message)
		{
			foreach (MonoBehaviour b in ms_behaviours.ToArray())
				if (b.m_started && b.m_enableSent && !b.m_destroyed)
					Messages.Send(b, message);
		}

		static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in ms_coroutines.ToArray())
				if (c.IsDue(endOfFrame))
					c.Step();
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			ms_invokes.Add(new PendingInvoke { m_owner = owner, m_method = method, m_time = Time.time + time });
		}

		internal static void CancelInvokes(MonoBehaviour owner) => ms_invokes.RemoveAll(p => p.m_owner == (object)owner);

		static void RunInvokes()
		{
			foreach (PendingInvoke p in ms_invokes.ToArray())
			{
				if (Time.time < p.m_time)
					continue;
				ms_invokes.Remove(p);
				if (p.m_owner.m_destroyed)
					continue;
				if (!Messages.Send(p.m_owner, p.m_method))
					Debug.LogError("Trying to Invoke method: " + p.m_owner.GetType().Name + "." + p.m_method + " couldn't be called.");
			}
		}

		static void RunDestroys()
		{
			Object[] due = ms_destroyQueue.ToArray();
			ms_destroyQueue.Clear();
			foreach (Object o in due)
				if (!o.m_destroyed)
					o.DestroyNow();
		}

		// Sends OnApplicationQuit to every live script (Application.Quit).
		internal static void Quit()
		{
			QuitRequested = true;
			PlayerPrefs.Save();
			foreach (MonoBehaviour b in ms_behaviours.ToArray())
				if (!b.m_destroyed)
					Messages.Send(b, "OnApplicationQuit");
		}

		// Destroys every object and puts time and the loop's state back to the start, so that a test starts clean.
		public static void Reset()
		{
			foreach (GameObject go in GameObject.AllLive())
				if (!go.m_destroyed && go.transform.parent == null)
					go.DestroyNow();
			foreach (Object o in Object.Live(typeof(Object)))
				if (!o.m_destroyed)
					o.DestroyNow();
			ms_behaviours.Clear();
			ms_coroutines.Clear();
			ms_destroyQueue.Clear();
			ms_invokes.Clear();
			ms_endOfFrames = 0;
			QuitRequested = false;
			Time.ResetClock();
			SceneManagement.SceneManager.ResetScenes();
			PlayerPrefs.Forget();
		}
	}
}
