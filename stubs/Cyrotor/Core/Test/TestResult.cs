// Stand-in for the framework's TestResult: finds functional test methods by reflection, runs one step by step and writes its outcome as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cyrotor.Test
{
	public class TestResult
	{
		private readonly MethodInfo method;
		private Coroutine coroutine;
		private string outputPath;

		private TestResult(MethodInfo method)
		{
			this.method = method;
			this.State = TestState.NotStarted;
		}

		public enum TestState
		{
			NotStarted,
			Running,
			Success,
			Error,
		}

		public string Name
		{
			get
			{
				return this.method.DeclaringType.Name + "." + this.method.Name;
			}
		}

		public TestState State { get; private set; }

		public string ErrorMessage { get; private set; }

		public bool IsFinished
		{
			get
			{
				return this.State == TestState.Success || this.State == TestState.Error;
			}
		}

		public static IEnumerable<TestResult> GetTestsFromAssembly(string assemblyName, string methodName)
		{
			Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(item => item.GetName().Name == assemblyName);
			if (assembly == null)
			{
				yield break;
			}

			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException exception)
			{
				types = exception.Types.Where(type => type != null).ToArray();
			}

			foreach (Type type in types)
			{
				foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				{
					if (candidate.GetCustomAttributes(typeof(FunctionalTestMethodAttribute), false).Length == 0)
					{
						continue;
					}

					if (!string.IsNullOrEmpty(methodName) && candidate.Name != methodName && type.Name + "." + candidate.Name != methodName)
					{
						continue;
					}

					if (typeof(IEnumerator).IsAssignableFrom(candidate.ReturnType) && candidate.GetParameters().Length == 0)
					{
						yield return new TestResult(candidate);
					}
				}
			}
		}

		public void Start(string outputPath)
		{
			this.outputPath = outputPath;
			this.State = TestState.Running;
			try
			{
				IEnumerator enumerator = (IEnumerator)this.method.Invoke(null, null);
				this.coroutine = Coroutine.StartCoroutine(enumerator, this.Coroutine_Exception);
			}
			catch (Exception exception)
			{
				this.Finish(TestState.Error, exception.InnerException != null ? exception.InnerException.Message : exception.Message);
			}
		}

		public void Run()
		{
			if (this.State != TestState.Running || this.coroutine == null)
			{
				return;
			}

			this.coroutine.Run();
			if (this.State == TestState.Running && this.coroutine.IsFinished)
			{
				this.Finish(TestState.Success, null);
			}
		}

		private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
		{
			this.Finish(TestState.Error, e.Exception != null ? e.Exception.Message : "Unknown error.");
		}

		private void Finish(TestState state, string errorMessage)
		{
			this.State = state;
			this.ErrorMessage = errorMessage;
			if (errorMessage != null)
			{
				Jenkins.Log("{0}: {1}", this.Name, errorMessage);
			}

			Jenkins.SetVariable("TestResult", state.ToString());
			if (string.IsNullOrEmpty(this.outputPath))
			{
				return;
			}

			string json = "{\"name\":\"" + TestResult.Escape(this.Name) + "\",\"state\":\"" + state + "\"" +
				(errorMessage != null ? ",\"error\":\"" + TestResult.Escape(errorMessage) + "\"" : string.Empty) + "}";
			try
			{
				File.WriteAllText(this.outputPath, json);
			}
			catch (IOException exception)
			{
				Diagnostics.LogWarning("Could not write the test result to '{0}': {1}", this.outputPath, exception.Message);
			}
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", string.Empty);
		}
	}
}
