// Stands in for the sign-in services (Kongregate web login; the Google Play Games types src's delegates name), not rebuilt.
// The Kongregate user is a guest who never signs in.
using System;
using UnityEngine;

public enum KongregateState
{
	UNAVAILABLE,
	PENDING,
	GUEST,
	LOGGED_IN
}

public class Kongregate
{
	private static Kongregate instance = new Kongregate();

	public static Kongregate Instance
	{
		get { return instance; }
	}

	public event Action onAccountChange;

	public KongregateState GuestState
	{
		get { return KongregateState.GUEST; }
	}

	public string Username
	{
		get { return "Guest"; }
	}

	public void ShowSignIn()
	{
		Console.WriteLine("[kongregate] sign-in is not available: staying a guest");
	}

	public void Trace(string message)
	{
		Debug.Log("[kongregate] " + message);
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation
	{
	}

	public class TurnBasedMatch
	{
	}
}
