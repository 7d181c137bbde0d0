// The host program: starts the game as the Unity player would and reads the player's commands from standard input.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Host.Start();
		Console.WriteLine("ready (swipe WORD | tap Method [arg] | type NAME TEXT | key Escape | wait S | pause | resume | state | quit)");
		string line;
		while ((line = Console.ReadLine()) != null && Host.Command(line)) { }
		return 0;
	}
}
