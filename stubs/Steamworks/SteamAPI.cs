// Stand-in for Steamworks.NET's SteamAPI, SteamClient, DllCheck and Packsize, and its callback dispatch (Callback<T>, CallResult<T>): results are queued and delivered on RunCallbacks.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamAPI
	{
		static readonly List<Action> s_pending = new List<Action>();
		internal static readonly List<object> s_registered = new List<object>();
		static ulong s_lastCall;

		public static bool Init() { return true; }

		public static void Shutdown()
		{
			s_pending.Clear();
			s_registered.Clear();
		}

		// Delivers what was queued before this call; what the handlers queue waits for the next call.
		public static void RunCallbacks()
		{
			Action[] now = s_pending.ToArray();
			s_pending.Clear();
			foreach (Action a in now) a();
		}

		// A handler that throws is logged and the others still run.
		static void Safe(Action a)
		{
			try { a(); }
			catch (Exception e) { UnityEngine.Debug.LogException(e); }
		}

		internal static void Post<T>(T data)
		{
			s_pending.Add(() =>
			{
				foreach (object o in s_registered.ToArray())
					if (o is Callback<T> cb) Safe(() => cb.Deliver(data));
			});
		}

		internal static SteamAPICall_t PostResult<T>(T data)
		{
			SteamAPICall_t call = new SteamAPICall_t(++s_lastCall);
			s_pending.Add(() =>
			{
				foreach (object o in s_registered.ToArray())
					if (o is CallResult<T> cr) Safe(() => cr.Deliver(call, data));
			});
			return call;
		}
	}

	public sealed class Callback<T> : IDisposable
	{
		public delegate void DispatchDelegate(T param);
		DispatchDelegate m_Func;

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }

		public Callback(DispatchDelegate func)
		{
			m_Func = func;
			SteamAPI.s_registered.Add(this);
		}

		public void Unregister() { SteamAPI.s_registered.Remove(this); }
		public void Dispose() { Unregister(); }
		internal void Deliver(T param) { m_Func?.Invoke(param); }
	}

	public sealed class CallResult<T> : IDisposable
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		APIDispatchDelegate m_Func;
		ulong m_call;

		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

		public CallResult(APIDispatchDelegate func = null) { m_Func = func; }

		// Waits for the result of hAPICall; a later Set replaces the call it waits for.
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) m_Func = func;
			m_call = hAPICall.m_SteamAPICall;
			if (!SteamAPI.s_registered.Contains(this)) SteamAPI.s_registered.Add(this);
		}

		public void Dispose() { SteamAPI.s_registered.Remove(this); }

		internal void Deliver(SteamAPICall_t call, T param)
		{
			if (m_call == 0 || call.m_SteamAPICall != m_call) return;
			m_call = 0;
			SteamAPI.s_registered.Remove(this);
			m_Func?.Invoke(param, false);
		}
	}

	public static class SteamClient
	{
		internal static SteamAPIWarningMessageHook_t s_warningHook;
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { s_warningHook = pFunction; }
	}

	public static class DllCheck
	{
		public static bool Test() { return true; }
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}
}
