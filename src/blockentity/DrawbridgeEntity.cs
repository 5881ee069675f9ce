/*
 * Starts a drawbridge's open or close cycle on the server and declares both orientations, so its
 * spacer grid has horizontal parts plus vertical parts above row 0.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using medievalexpansion.src.util;
using gates.src.model;
using gates.src.util;
using System.Collections.Generic;

namespace gates.src.blockentity;

public class DrawbridgeEntity : AbstractMultiBlockEntity
{
    
    
    protected override List<OrientationEnum> SupportedOrientation
    {
        get => new List<OrientationEnum>() { OrientationEnum.HORIZONTAL, OrientationEnum.VERTICAL};
    }
    
    public void OnBlockInteract()
    {
        // Clicks during a change and on the client are ignored.
        if (!IsChanging && Api.Side == EnumAppSide.Server)
        {
            int animationLength = IsClosed() ? GetAnimationLengthForOpening() : GetAnimationLengthForClosing();
            // The delay is 31 ms per unit of animation length divided by speed, e.g. length 60 at
            // speed 1 gives 1860 ms.
            milliSecondsForAnimationDelay = (int)System.Math.Round(animationLength * 31 / speed); 
            lastInteractionInMillis = Api.World.ElapsedMilliseconds;
            IsChanging = true;
            if (IsClosed())
            {
                Api.World.PlaySoundAt(GetOpenSound(), CurrentPos.X, CurrentPos.Y, CurrentPos.Z, null, true, 32);
            }
            else
            {
                Api.World.PlaySoundAt(GetCloseSound(), CurrentPos.X, CurrentPos.Y, CurrentPos.Z, null, true, 32);
            }
        }
    }
}
