/*
 * Checks the rules three shared services keep: the EventCenter bus, the CoroutineProxy host and
 * the key/value parser behind ClientStorage. Each test registers listeners, starts coroutines or
 * writes a config file, then asserts on what came back. Coroutines advance only when
 * EngineHost.Step is called, so each Step is exactly one resume of every running coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// The rules the game's services rest on: the event bus, the coroutine host and the text parser.
[Collection("Engine")]
public class CoreServicesTests : IDisposable
{
	/// <summary>
	/// Clearing the host in both the constructor and Dispose means a test neither sees listeners,
	/// coroutines or files left by another test nor leaves its own behind. The xUnit "Engine"
	/// collection keeps these tests from running in parallel with other classes in that collection.
	/// </summary>
	public CoreServicesTests()
	{
		GameTestHost.Clear();
	}

	public void Dispose()
	{
		GameTestHost.Clear();
	}

	#region EventCenter
	[Fact]
	public void EventReachesEachListenerAndNoRemovedOne()
	{
		var got = new List<string>();
		UnityAction<object> first = arg => got.Add("first:" + arg);
		UnityAction<object> second = arg => got.Add("second:" + arg);
		UnityAction<object> removed = arg => got.Add("removed:" + arg);
		EventCenter.AddListener("MainPeoperty", first);
		EventCenter.AddListener("MainPeoperty", second);
		EventCenter.AddListener("MainPeoperty", removed);
		// The removed listener is added and then taken off before the invoke, so its absence from
		// got shows that removal works even when several listeners share one name.
		EventCenter.RemoveListener("MainPeoperty", removed);

		EventCenter.Invoke("MainPeoperty", 7);
		// An event name with no listeners adds nothing to got and must not throw.
		EventCenter.Invoke("OtherEvent", 8);

		Assert.Equal(new[] { "first:7", "second:7" }, got);
	}

	[Fact]
	public void GenericInvokeReachesObjectAndTypedListeners()
	{
		object plain = null;
		string typed = null;
		UnityAction<string> typedListener = s => typed = s;
		EventCenter.AddListener(EventType.CloseWindow, arg => plain = arg);
		EventCenter.AddListener<string>(EventType.CloseWindow, typedListener);

		// The listeners were registered under the EventType value but are reached through the name
		// string "CloseWindow", so the enum value and its name must address one event.
		EventCenter.Invoke<string>("CloseWindow", "UIDailyBonus");
		Assert.Equal("UIDailyBonus", plain);
		Assert.Equal("UIDailyBonus", typed);

		typed = null;
		// Removing the typed listener leaves the object one in place, which is why plain still
		// changes while typed stays null.
		EventCenter.RemoveListener<string>(EventType.CloseWindow, typedListener);
		EventCenter.Invoke(EventType.CloseWindow, "UIDailyTask");
		Assert.Equal("UIDailyTask", plain);
		Assert.Null(typed);
	}

	[Fact]
	public void RemoveAllClearsEveryListener()
	{
		int calls = 0;
		EventCenter.AddListener("NewDays", arg => calls++);
		EventCenter.AddListener<object>("Logout", arg => calls++);
		// RemoveAll has to drop both the object listener and the generic one registered with
		// <object>.
		EventCenter.RemoveAll();

		EventCenter.Invoke("NewDays");
		EventCenter.Invoke("Logout", 1);
		Assert.Equal(0, calls);
	}
	#endregion

	#region CoroutineProxy
	/// <summary>
	/// Ticks once per resume and never ends, so its counter equals the number of frames the
	/// coroutine ran.
	/// </summary>
	static IEnumerator Count(Action tick)
	{
		while (true)
		{
			tick();
			yield return null;
		}
	}

	[Fact]
	public void StopAllSparesWhatStartWithoutStopBegan()
	{
		int stopped = 0, spared = 0;
		CoroutineProxy.Start(Count(() => stopped++));
		CoroutineProxy.StartWithoutStop(Count(() => spared++));
		EngineHost.Step();
		EngineHost.Step();

		CoroutineProxy.StopAll();
		// Snapshots taken after StopAll; any later change to stopped would mean StopAll missed a
		// coroutine started with Start.
		int stoppedBefore = stopped, sparedBefore = spared;
		EngineHost.Step();
		EngineHost.Step();

		Assert.True(sparedBefore > 0);
		Assert.Equal(stoppedBefore, stopped);
		// One tick per Step, so the two Steps after StopAll must add exactly 2 to spared.
		Assert.Equal(sparedBefore + 2, spared);
	}

	[Fact]
	public void StopEndsOnlyThatCoroutine()
	{
		int stopped = 0, running = 0;
		Coroutine coroutine = CoroutineProxy.Start(Count(() => stopped++));
		CoroutineProxy.Start(Count(() => running++));
		EngineHost.Step();
		// Stop takes the handle returned by Start and must leave the other coroutine running.
		CoroutineProxy.Stop(coroutine);
		int stoppedBefore = stopped, runningBefore = running;
		EngineHost.Step();

		Assert.Equal(stoppedBefore, stopped);
		Assert.Equal(runningBefore + 1, running);
	}
	#endregion

	#region TextParser
	[Fact]
	public void TextParserReadsTheKeyValueTextOfLanguageFiles()
	{
		// The file mixes a "#" comment, a blank line and a line without "=". A value that itself
		// holds "=" and "?" is split only at the first " = ", and the two characters backslash-n
		// in a value become a real newline.
		FileEx.WriteAllText(Env.dataPath + "client.cfg",
			"# client settings\r\nserver = http://a.example/m/?x=1\r\n\r\nUI.Confirm.Wanted = Line one\\nLine two\r\nbad line\r\n", Encoding.UTF8);
		var storage = new ClientStorage();

		Assert.Equal("http://a.example/m/?x=1", storage.Get("server"));
		Assert.Equal("Line one\nLine two", storage.Get("UI.Confirm.Wanted"));
		// A line without "=" yields no key, and a comment line is not read as one.
		Assert.Null(storage.Get("bad line"));
		Assert.Null(storage.Get("# client settings"));
	}
	#endregion
}
