/*
 * Block entity for a multiblock portcullis. It takes its spacer block name from the block's
 * attributes and, on the server, begins a raise or lower cycle using timing and state fields
 * inherited from AbstractMultiBlockEntity.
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
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace gates.src.blockentity
{
    public class PortcullisEntity : AbstractMultiBlockEntity
    {
        /// <summary>
        /// Both spacer directions read the same spacerBlockName attribute. The result is an empty
        /// string when the block has no attributes, and it can be null when the attribute itself is
        /// absent.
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
            if (OwnBlock?.Attributes == null)
            {
                return "";
            }

            return OwnBlock?.Attributes?["spacerBlockName"]?.AsString();
        }

        public void OnBlockInteract()
        {
            // only server side
            if (!IsChanging && Api.Side == EnumAppSide.Server)
            {
                var animationLength = IsClosed() ? GetAnimationLengthForOpening() : GetAnimationLengthForClosing();

                // Delay scales with animation length and inversely with speed; for example, a
                // length of 40 at speed 4 gives round(40 * 31 / 4) = 310.
                milliSecondsForAnimationDelay = (int)Math.Round(animationLength * 31 / speed);
                lastInteractionInMillis = Api.World.ElapsedMilliseconds;
                IsChanging = true;
                // The state is still the pre-change one here, so a closed portcullis plays the
                // open sound.
                if (this.IsClosed())
                {
                    this.Api.World.PlaySoundAt(GetOpenSound(), this.CurrentPos.X, this.CurrentPos.Y, this.CurrentPos.Z, null);
                }
                else
                {
                    this.Api.World.PlaySoundAt(GetCloseSound(), this.CurrentPos.X, this.CurrentPos.Y, this.CurrentPos.Z, null);
                }
            }
        }


    }
}
