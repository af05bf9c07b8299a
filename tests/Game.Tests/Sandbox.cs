using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a test body on a fresh load of the game, the engine and the tests, so that each run starts
/// with the static state of a new process, as the Player does. The body must capture nothing.
/// </summary>
static class Sandbox
{
	class Context : AssemblyLoadContext
	{
		public Context() : base(true) { }

		protected override Assembly Load(AssemblyName name)
		{
			string file = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			bool own = name.Name == "Game" || name.Name == "UnityEngine" || name.Name == "Game.Tests";
			return own ? LoadFromAssemblyPath(file) : null;
		}
	}

	public static void Run(Action body)
	{
		var context = new Context();
		try
		{
			Assembly tests = context.LoadFromAssemblyPath(typeof(Sandbox).Assembly.Location);
			MethodBase method = tests.ManifestModule.ResolveMethod(body.Method.MetadataToken);
			object target = body.Target == null ? null : Activator.CreateInstance(tests.GetType(body.Target.GetType().FullName), true);
			method.Invoke(target, null);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		finally
		{
			context.Unload();
		}
	}

	/// <summary>
	/// A data folder of the test's own; a new one is emptied.
	/// </summary>
	public static string Data(string name, bool fresh = true)
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", name);
		if (fresh && Directory.Exists(dir))
			Directory.Delete(dir, true);
		return dir;
	}

	/// <summary>
	/// Starts the game at the scene and runs its first frames.
	/// </summary>
	public static void Start(string scene, string data)
	{
		Host.Start(typeof(Game).Assembly, data, scene);
		Host.Wait(0.5f);
	}
}
