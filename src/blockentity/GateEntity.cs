/*
 * Block entity for a multiblock gate. It reads its spacer block name from the block's attributes
 * and, on the server, starts an open or close cycle when interacted with. The animation timing and
 * state it uses are inherited from AbstractMultiBlockEntity.
 */
using gates.src.block;
using gates.src.util;
using medievalexpansion.src.model;
using System;
using System.Collections.Concurrent;
using System.Numerics;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace gates.src.blockentity
{
    public class GateEntity : AbstractMultiBlockEntity
    {



        /// <summary>
        /// The horizontal and vertical spacers share the spacerBlockName attribute. A block without
        /// attributes yields an empty string, and a missing attribute can yield null through the
        /// null-conditional chain.
        /// </summary>
        protected override string SpacerBlockNameHorizontal()
        {
            if ( OwnBlock?.Attributes == null)
            {
                return "";
            }


            return OwnBlock?.Attributes?["spacerBlockName"]?.AsString();
        }

        protected override string SpacerBlockNameVertical()
        {
            if ( OwnBlock?.Attributes == null)
            {
                return "";
            }


            return OwnBlock?.Attributes?["spacerBlockName"]?.AsString();
        }

        public void OnBlockInteract()
        {
            //only serverside   
            if (!IsChanging && Api.Side == EnumAppSide.Server)
            {
                var animationLength = IsClosed() ? GetAnimationLengthForOpening() : GetAnimationLengthForClosing();

                //31 frames per second
                milliSecondsForAnimationDelay = (int)Math.Round(animationLength * 31 / speed);
                lastInteractionInMillis = Api.World.ElapsedMilliseconds;
                IsChanging = true;

                // IsClosed is read before any state changes, so a closed gate plays its opening
                // sound.
                if (IsClosed())
                {
                    this.Api.World.PlaySoundAt(GetOpenSound(), CurrentPos.X, CurrentPos.Y, CurrentPos.Z, null);
                }
                else
                {
                    this.Api.World.PlaySoundAt(GetCloseSound(), CurrentPos.X, CurrentPos.Y, CurrentPos.Z, null);
                }
            }
        }
    }
}
