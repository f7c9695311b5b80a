// A member of CopterImplSharedPart.cs that stays out of the build (see README): FollowOld starts
// RunFollowLoopAsync, which exists nowhere, and only CopterImplSharedPart.HoldAndMission.OtherVersion
// (also out of the build) calls it. FollowAsync in CopterImplSharedPart.Actions stands for
// following in the build.
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using PrireRa.Geography;
using PrireRa.Models;
using System.Threading.Tasks;
using System.Threading;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void FollowOld(

            IVisibleStatus target, bool keepYawDifference = false, bool keepFacingTarget = true, bool keep3DRelativeLocations = false)
        {
            // The request is dropped without notice if the copter is disconnected, locked, told to
            // follow itself, or in emergency hover.
            if (!IsConnected || !IsUnlocked || this == target || IsEmergencyHoverActive)
            {
                return;
            }
            _followTarget = target;
            // The offsets are captured relative to the target at this moment. For example, at 30 m
            // with the target at 10 m, the stored difference is 20.
            _followAltDifference = Altitude - target.Altitude;
            _followDistance = (float)target.CalcDistance2D(this);
            _followKeepYawDifference = keepYawDifference;
            _followKeepFacingTarget = keepFacingTarget;
            _followKeep3DRelativeLocations = keep3DRelativeLocations;
            // The bearing from the target to this copter is stored in degrees, while the direction
            // is computed in radians.
            _followSelfDirectionFromTarget = (float)target.CalcDirection2D(this).RadToDeg();
            // The target's yaw is normalized before it is stored, so later yaw differences compare
            // values from one common range.
            _followTargetOriginalYaw = target.Yaw.NormalizeDirection();


            // If a follow is already running, the fields above are simply overwritten and no
            // second loop is started.
            if (this.State == CopterState.Following)
            {
                return;
            }

            // The loop is started on the thread pool and not awaited, so this method returns
            // before following has begun.
            Task.Run(() => RunFollowLoopAsync());
        }
        #endregion
    }
}
