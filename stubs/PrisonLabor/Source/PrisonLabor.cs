/*
 * Stand-in for the prison labor add-on, not the add-on itself: the three members that the mod
 * patches, each doing the add-on's own plain part.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;

namespace PrisonLabor.Core.MainButton_Window
{
    public class CustomTabWindow
    {
        /// <summary>The add-on's own list: prisoners of the current map whose work is turned on.</summary>
        public IEnumerable<Pawn> Pawns
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                PrisonerInteractionModeDef work = DefDatabase<PrisonerInteractionModeDef>.GetNamed("PrisonLabor_workOption");
                return Find.CurrentMap.mapPawns.PrisonersOfColony.Where(pawn => pawn.guest.IsInteractionEnabled(work));
            }
        }
    }

    public class PrisonerButtonWindow
    {
        public Vector2 RequestedTabSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new(1010f, 640f);
        }
    }
}

namespace PrisonLabor.Core.Components
{
    public class PrisonerComp
    {
        public int timesDrawn;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PostDraw() => timesDrawn++;
    }
}
