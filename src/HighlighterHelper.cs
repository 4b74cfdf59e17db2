/*
 * Bundles a Highlighter with counters for its last state, iterations and cooldown; construction
 * starts LastState at -1 and the counters at 0.
 */
using HarmonyLib;
using Milkstone.Utils;
using UnityEngine;
namespace BetterCreatureAI
{
    public class HighlighterHelper
    {
        public int LastState;
        public int Iterations;
        public int Cooldown;
        public Highlighter Highlighter;
        public HighlighterHelper()
        {
            LastState = -1;
            Iterations = 0;
            Cooldown = 0;
        }
    }
}
