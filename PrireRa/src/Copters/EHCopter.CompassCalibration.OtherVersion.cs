/*
 * Runs a compass calibration session on the copter. StartCalibrateAsync resets the shared
 * calibration state, subscribes the sensor handlers and switches the copter to a special data
 * stream, and FinishCalibrationAsync undoes both. CalculateClicked handles each compass sample and
 * reads the second compass offsets once. When it has enough samples or a full coverage mask, it
 * hands off to WriteValue and WriteValue2, which write offsets to the copter parameters. Progress
 * is reported through CalibratingCompass events that carry a step state, and -1000 marks an offset
 * that is not yet known or read.
 */
using PrireRa.Core;
using PrireRa.Core.Exceptions;
using PrireRa.Geography;
using PrireRa.Models;
using PrireRa.Services;
using PrireRa.Win32;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart, ICopter
    {
        /// <summary>
        /// Callers cannot await this async void method. _isCalibrating is set true at the end even
        /// when the copter is not connected; in that case no step events are raised and no data
        /// stream is requested.
        /// </summary>
        public async void StartCalibrateAsync()
        {
            // The 60 horizontal and vertical items are built only once per instance and later
            // sessions reuse them, which the indexed reset loop below depends on.
            if (HorizontalEllipseItems.Count == 0)
            {
                for (var i = 0; i < 60; i++)
                {
                    HorizontalEllipseItems.Add(new FixedItem { Index = i + 1 });
                    VerticalEllipseItems.Add(new FixedItem { Index = i + 1 });
                }
            }
            // FinishCalibrationAsync removes these subscriptions, so the two methods are meant to
            // be called as a pair.
            SensorDataReceived += Copter_SensorDataReceived;
            ScaleImu2Received += Copter_ScaleImu2Received;
            SensorOffsetsReceived += Copter_SensorOffsetsReceived;
            _datacompass1.Clear();
            _datacompass2.Clear();
            _buff = 0;
            // -1000 marks each offset as not yet known. WriteValue, WriteValue2 and
            // CalculateClicked compare against it to decide whether to write or read a parameter.
            _firstDataOfsY = -1000;
            _firstDataOfsX = -1000;
            _firstDataOfsZ = -1000;
            _newOffsetX = -1000;
            _newOffsetY = -1000;
            _newOffsetZ = -1000;
            _lastCompassValue = null;
            COMPASS_OFS2_X = -1000;
            COMPASS_OFS2_Y = -1000;
            COMPASS_OFS2_Z = -1000;
            _deviationAfter = 0;
            _isCalculation = false;
            _isPassedForCalibration = false;
            for (var i = 0; i < 60; i++)
            {
                HorizontalEllipseItems[i].IsEnabled = false;
                VerticalEllipseItems[i].IsEnabled = false;
            }
            if (IsAbsolutelyConnected)
            {
                _CompassCalibrationStep = CompassCalibrationStepState.Calibration_Compass_State_Ready;
                CalibratingCompass?.Invoke(this,
                    new CalibratingCompassEventArgs { FixedItems = HorizontalEllipseItems, State = _CompassCalibrationStep });
                // Existing streams are stopped before the special stream is requested, so the
                // handlers see only calibration data. The Haveready step is raised only after both
                // awaits finish.
                await StopAllCopterDataAsync();
                await RequestSpecialDataAsync(1, 10);
                _CompassCalibrationStep = CompassCalibrationStepState.Calibration_Compass_State_Haveready;
                CalibratingCompass?.Invoke(this, new CalibratingCompassEventArgs
                {
                    FixedItems = HorizontalEllipseItems,
                    State = _CompassCalibrationStep
                });
            }
            _isCalibrating = true;
        }

        public void WriteValue(ICopter copter)
        {
            // The work runs on a thread pool task, so this method returns at once and the End
            // event is raised from that task. The loop body always returns on its first pass, so
            // it acts as a guarded single run that is skipped when _writeValueFlag is false or the
            // step is Cancel.
            Task.Run(async () =>
            {
                while (_writeValueFlag && _CompassCalibrationStep != CompassCalibrationStepState.Calibration_Compass_State_Cancel)
                {
                    if (copter == null || !copter.IsAbsolutelyConnected)
                    {
                        _CompassCalibrationStep = CompassCalibrationStepState.Calibration_Compass_State_Error;
                        CalibratingCompass?.Invoke(this, new CalibratingCompassEventArgs { FixedItems = VerticalEllipseItems, State = _CompassCalibrationStep });
                        return;
                    }

                    // Only offsets that have moved off the -1000 marker are written, and each
                    // write is awaited before the next one starts.
                    if (_newOffsetX != -1000)
                        await copter?.SetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS_X), _newOffsetX, -1);
                    if (_newOffsetY != -1000)
                        await copter?.SetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS_Y), _newOffsetY, -1);
                    if (_newOffsetZ != -1000)
                        await copter?.SetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS_Z), _newOffsetZ, -1);

                    // Deviation is the spread of the magnitude range divided by its sum, scaled to
                    // percent and truncated by the int cast. Pass or fail depends only on the
                    // second set, which must be 10 or below.
                    _pre1 = (_tempmagmax1 - _tempmagmin1) / (_tempmagmax1 + _tempmagmin1);
                    _deviationBefore = (int)(_pre1 * 100);

                    _pre2 = (_tempmagmax2 - _tempmagmin2) / (_tempmagmax2 + _tempmagmin2);
                    _deviationAfter = (int)(_pre2 * 100);

                    _isPassedForCalibration = _deviationAfter <= 10;

                    _isCalculation = false;

                    _CompassCalibrationStep = CompassCalibrationStepState.Calibration_Compass_State_End;
                    CalibratingCompass?.Invoke(this, new CalibratingCompassEventArgs
                    {
                        FixedItems = VerticalEllipseItems,
                        State = _CompassCalibrationStep,
                        IsPassedForCalibration = _isPassedForCalibration,
                        DeviationAfter = _deviationAfter,
                        DeviationBefore = _deviationBefore
                    });

                    // Clearing the flag prevents another write until something sets it again.
                    _writeValueFlag = false;
                    return;
                }
            });
        }

        /// <summary>
        /// Runs on the caller's context rather than a separate task and raises no End event. Each
        /// write is gated on the COMPASS_OFS2 value read from the copter being known, and it sends
        /// the matching _newOffset2 field.
        /// </summary>
        public async void WriteValue2(ICopter copter)
        {
            while (_writeValueFlag2 && _CompassCalibrationStep != CompassCalibrationStepState.Calibration_Compass_State_Cancel)
            {
                if (copter == null || !copter.IsAbsolutelyConnected)
                {
                    _CompassCalibrationStep = CompassCalibrationStepState.Calibration_Compass_State_Error;
                    CalibratingCompass?.Invoke(this, new CalibratingCompassEventArgs { FixedItems = VerticalEllipseItems, State = _CompassCalibrationStep });
                    return;
                }

                if (COMPASS_OFS2_X != -1000)
                    await copter?.SetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS2_X), _newOffset2X, -1);
                if (COMPASS_OFS2_Y != -1000)
                    await copter?.SetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS2_Y), _newOffset2Y, -1);
                if (COMPASS_OFS2_Z != -1000)
                    await copter?.SetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS2_Z), _newOffset2Z, -1);

                _writeValueFlag2 = false;
                return;
            }
        }

        /// <summary>
        /// Handles one compass sample. After classifying the sample as horizontal or vertical, it
        /// decides whether calibration is complete or only the horizontal phase is done.
        /// </summary>
        private async void CalculateClicked(ICopter copter, CompassBean data)
        {
            if (copter == null)
                return;
            if (CheckIfIsHorizontal(data))
                CalToByte(data, true);
            if (CheckIfIsVertical(data))
                CalToByte(data, false);

            // The second compass offsets are read at most once per session. A failed read is
            // swallowed and leaves -1000 in place, so that compass is simply not written later.
            try
            {
                if (COMPASS_OFS2_X == -1000)
                    COMPASS_OFS2_X = await copter.GetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS2_X), -1);
                if (COMPASS_OFS2_Y == -1000)
                    COMPASS_OFS2_Y = await copter.GetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS2_Y), -1);
                if (COMPASS_OFS2_Z == -1000)
                    COMPASS_OFS2_Z = await copter?.GetParamAsync(MavlinkAnalysis.GetName((int)MavlinkAnalysis.MavlinkParam.COMPASS_OFS2_Z), -1);
            }
            catch (Exception)
            {
            }

            // More than 400 samples in _datacompass1 ends calibration at once, even if the
            // coverage mask is incomplete, and WriteValue2 is not called on this path.
            if (_datacompass1.Count > 400)
            {
                _isCalculation = true;
                FinishCalibrate();
                WriteValue(copter);

                _CompassCalibrationStep = CompassCalibrationStepState.Calibration_Compass_State_BeginCheck;
                CalibratingCompass?.Invoke(this, new CalibratingCompassEventArgs { FixedItems = VerticalEllipseItems, State = _CompassCalibrationStep });

                return;
            }

            // _buff is a bit mask that starts at 0, and 255 means all eight bits are set. For
            // example, 0x0F fails this test but passes the next one and raises Botton, while 0xFF
            // finishes calibration.
            if (_buff == 255)
            {
                _isCalculation = true;

                FinishCalibrate();

                WriteValue(copter);

                // The second compass is written only when all three of its parameters were read
                // successfully.
                if (COMPASS_OFS2_X != -1000 && COMPASS_OFS2_Y != -1000 && COMPASS_OFS2_Z != -1000)
                {
                    WriteValue2(copter);
                }

                _CompassCalibrationStep = CompassCalibrationStepState.Calibration_Compass_State_BeginCheck;
                CalibratingCompass?.Invoke(this, new CalibratingCompassEventArgs { FixedItems = VerticalEllipseItems, State = _CompassCalibrationStep });
            }
            else if ((_buff & 0xf) == 0xf)
            {
                _CompassCalibrationStep = CompassCalibrationStepState.Calibration_Compass_State_Botton;
                CalibratingCompass?.Invoke(this, new CalibratingCompassEventArgs { FixedItems = VerticalEllipseItems, State = _CompassCalibrationStep });
            }
        }

        /// <summary>
        /// Convenience overload that supplies a fresh RequestNReplyContext for each request.
        /// </summary>
        public async Task<byte[]> SendCANDataAsync(byte cmd, byte[] data, int dataLen, int millisecondsTimeout)
        {
            return await SendCANDataAsync(cmd, data, dataLen, new RequestNReplyContext(), millisecondsTimeout);
        }

        /// <summary>
        /// Reverses StartCalibrateAsync. Normal data is requested again only when the copter is
        /// connected, but the flag is cleared and the handlers are removed in every case.
        /// </summary>
        public async void FinishCalibrationAsync()
        {
            if (IsAbsolutelyConnected)
            {
                await GetCopterDataAsync();
            }

            _isCalibrating = false;

            SensorDataReceived -= Copter_SensorDataReceived;
            ScaleImu2Received -= Copter_ScaleImu2Received;
            SensorOffsetsReceived -= Copter_SensorOffsetsReceived;
        }
    }
}
