/*
 * Calls the game's classes directly, without a scene. It covers ServiceCall's tally of step
 * answers, UIController's email check, the header that WWWHeaders builds and ConnectivityTest's
 * TCP probe against a listener on the local machine.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The rules that need no scene: src/'s own classes, called directly.
public class RuleTests
{
	/// <summary>
	/// Unity components come from AddComponent on a GameObject, not from a constructor, so each
	/// test makes a fresh GameObject to hold one.
	/// </summary>
	static ServiceCall NewServiceCall()
	{
		return new GameObject("ServiceCall").AddComponent<ServiceCall>();
	}

	[Fact]
	public void StepRecordCountsTheRightAnswers()
	{
		// The step record is shared static state, so the test sets the instance and clears the
		// record before adding answers.
		ServiceCall.instance = NewServiceCall();
		ServiceCall.ClearStepData();
		ServiceCall.AddStepData(true, 0.75f);
		ServiceCall.AddStepData(false, 1.2f);
		ServiceCall.AddStepData(true, 2f);
		// Three answers are added and two of them are true, so the count is 2 whatever times are
		// passed beside them.
		Assert.Equal(2, ServiceCall.GetCorrectStepDataScore());
		Dictionary<string, int> score = ServiceCall.GetStepDataScore();
		Assert.Equal(2, score["Correct"]);
		Assert.Equal(1, score["Incorrect"]);
	}

	[Fact]
	public void EmailCheckTakesAddressesAndRefusesOtherText()
	{
		UIController ui = new GameObject("UIController").AddComponent<UIController>();
		Assert.True(ui.IsValidEmail("player.one@example.com"));
		// A doubled dot before the @ is refused, as are text with no @ and the empty string.
		Assert.False(ui.IsValidEmail("player..one@example.com"));
		Assert.False(ui.IsValidEmail("player"));
		Assert.False(ui.IsValidEmail(""));
	}

	[Fact]
	public void AuthorizationIsBasicOfUserAndPassword()
	{
		// Expects the HTTP Basic scheme: "Basic " followed by the base64 of the user and the
		// password.
		Assert.Equal("Basic YWI6Y2Q=", WWWHeaders.CreateAuthorization("ab", "cd"));
	}

	[Fact]
	public void ConnectionCheckAnswersWhetherThePortTakesAConnection()
	{
		// Port 0 lets the system pick a free port, which is then read back from LocalEndpoint, so
		// the test does not depend on any fixed port being free.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		ConnectivityTest open = new ConnectivityTest { _IP = "127.0.0.1", _port = port };
		Assert.True(open.CheckConnectionViaTCPSocket());
		// Once the listener stops, nothing accepts on that port, so a new check of the same port
		// must answer false.
		listener.Stop();
		ConnectivityTest closed = new ConnectivityTest { _IP = "127.0.0.1", _port = port };
		Assert.False(closed.CheckConnectionViaTCPSocket());
	}
}
