// Stand-in for Rewired (gamepad input): players 0-7, named Player0 to Player7, whose buttons are
// pressed by the typed command `press P ACTION` for one frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        private string pressedAction;
        private int pressedFrame = -1;

        public int id { get; init; }
        public string name { get; init; }

        public bool GetButtonDown(string actionName) => pressedFrame == Time.frameCount && pressedAction == actionName;

        internal void Press(string actionName)
        {
            pressedAction = actionName;
            pressedFrame = Time.frameCount;
        }
    }

    public static class ReInput
    {
        public static bool isReady => true;
        public static PlayerHelper players { get; } = new();

        public class PlayerHelper
        {
            private readonly IList<Player> all = Enumerable.Range(0, 8).Select(id => new Player { id = id, name = $"Player{id}" }).ToList();

            public Player GetPlayer(int playerId) => all.ElementAtOrDefault(playerId);

            public IList<Player> GetPlayers() => all;
        }
    }
}
