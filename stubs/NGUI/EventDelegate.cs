// Stand-in for the NGUI UI plugin: EventDelegate, a callback or a named method on a target (with arguments), run in lists.
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class EventDelegate
{
	public delegate void Callback ();

	public class Parameter
	{
		public object value;

		public Parameter (object value)
		{
			this.value = value;
		}
	}

	public MonoBehaviour target;
	public string methodName;
	public Parameter[] parameters = new Parameter[0];

	Callback mCallback;

	public EventDelegate (Callback call)
	{
		mCallback = call;
	}

	public EventDelegate (MonoBehaviour target, string methodName, params object[] args)
	{
		this.target = target;
		this.methodName = methodName;
		parameters = new Parameter[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			parameters[i] = new Parameter(args[i]);
		}
	}

	public bool Execute ()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (target == null || string.IsNullOrEmpty(methodName))
		{
			return false;
		}

		// Parameters left out take their declared defaults.
		foreach (MethodInfo Method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
		{
			ParameterInfo[] Infos = Method.GetParameters();
			if (Method.Name != methodName || Infos.Length < parameters.Length || (Infos.Length > parameters.Length && !Infos[parameters.Length].IsOptional))
			{
				continue;
			}
			object[] Args = new object[Infos.Length];
			for (int i = 0; i < Args.Length; i++)
			{
				Args[i] = i < parameters.Length ? parameters[i].value : Infos[i].DefaultValue;
			}
			Method.Invoke(target, Args);
			return true;
		}
		Debug.LogError("EventDelegate: " + target.GetType().Name + " has no method " + methodName);
		return false;
	}

	public static void Execute (List<EventDelegate> list)
	{
		for (int i = 0; list != null && i < list.Count; i++)
		{
			list[i].Execute();
		}
	}

	public static EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		EventDelegate Delegate = new EventDelegate(callback);
		// Here the callback is always appended, so adding the same one twice runs it twice, and a
		// null list throws. NGUI's EventDelegate.Add instead returns the existing entry for a
		// callback already in the list, and logs a warning for a null list.
		list.Add(Delegate);
		return Delegate;
	}
}
