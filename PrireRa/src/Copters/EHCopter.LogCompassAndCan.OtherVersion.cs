namespace PrireRa.Copters
{
  using PrireRa.CommShared;
  using PrireRa.FileTransfer;
  using PrireRa.Geography;
  using PrireRa.Protocols;
  using static PrireRa.Protocols.MAVLink;
  using PrireRa.UDP.PrivateCommProtocol;
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;

  [DebuggerDisplay("Name={Name}")]
  public partial class EHCopter : CopterImplSharedPart, ICopter, ICopterStatus, IVisibleStatus, ILocation, ILocation2D, IAttitude, ICopterEvents, ICopterActions, ICopterActionsSharedByCopterManager, ICopterMissionActions, ICopterCommunication, INotifyPropertyChanged, IDisposable
  {

    /// <summary>
    /// 获取飞机日志文件列表。
    /// </summary>
    public async Task<ICollection<LogFileListItem>> GetLogFileInfoList(
      CancellationTokenSource cts = null,
      Action<LogFileListItem> gotItemCallback = null)
    {
      if (cts == null)
      {
        cts = new CancellationTokenSource();
      }

      var list = new List<LogFileListItem>();
      byte p3;
      for (int i = 0; i < 255; ++i)
      {
        var res = await SendFileTransferProtocolReadDir((byte)i / 9, (byte)(i % 9), 10, 1500, cts);
        var skip = false;
        for (byte j = 0; j < 9; ++j)
        {
          var item = mavlink_file_transfer_protocol_t.ToNameString(res.payload, 12, 251, j, out p3);
          if (p3 == 255) break;

          string name = item.Item2;
          uint size = item.Item1;
          var fileSizeInfo = new LogFileListItem(name, size);

          if (cts.IsCancellationRequested)
          {
            throw new TaskCanceledException();
          }

          if (gotItemCallback != null)
          {
            gotItemCallback(fileSizeInfo);
          }

          list.Add(fileSizeInfo);

          if (!name.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
          {
            skip = true;
          }
        }

        if (skip)
        {
          continue;
        }

        await GetFileSizeAsync(this, list, cts);
      }

      return list;

      #region 本地附属函数
      async Task GetFileSizeAsync(
        ICopter copter,
        List<LogFileListItem> list,
        CancellationTokenSource cts_20180410)
      {
        var tasks = new List<Task<LogFileListItem>>();

        for (int j = 0; j < list.Count; j += 31)
        {
          var item = list[j];
          var task = copter.SendFileTransferProtocolExtReadFile(
          "@LOGDF/" + item.Name,
          0,
          break_next_offset: 1,
          break_continue_flag: 0,
          millisecondsTimeout: 1500,
          ct: cts_20180410).ContinueWith(reslt =>
          {
            if (cts_20180410.IsCancellationRequested)
            {
              return item;
            }

            byte p3_20180312;
            var item1_20180312 = mavlink_file_transfer_protocol_t.ToNameString(reslt.Result.payload, 5, 239, 255, out p3_20180312);
            uint size = item1_20180312.Item1;
            item.Size = size;

            return item;
          }, cts_20180410.Token);

          tasks.Add(task);
        }

        await Task.WhenAll(tasks.ToArray());
      }
      #endregion
    }

    public async Task<LogFileListItem> GetExtendedLogFileInfo(CancellationTokenSource cts = null)
    {
      var item1 = new LogFileListItem("LOGEX.BIN", 0);
      bool bIsFirstPkt = true;

      for (; ; )
      {
        if (bIsFirstPkt)
        {
          var result = await SendFileTransferProtocolExtResetSessions(1);
          bIsFirstPkt = false;

          if (result != EResultCode.API_NOERROR)
          {
            return null;
          }
        }

        var res = await SendFileTransferProtocolExtReadFile(
          "@LOGDF/LOGEX.BIN",
          item1.Offset,
          break_next_offset: 1,
          break_continue_flag: 0,
          millisecondsTimeout: 1500,
          ct: cts);

        byte p3;
        var item = mavlink_file_transfer_protocol_t.ToNameString(res.payload, 5, 239, 255, out p3);
        uint size = item.Item1;
        if (size == 0)
        {
          break;
        }

        item1.Size = size;
        item1.AppendHash(res);
      }

      return item1;
    }


    /// <summary>
    /// 下载飞机上的日志文件。
    /// </summary>
    public async Task<string> GetLogFile(
      LogFileListItem item,
      string savePath,
      string saveName,
      bool bConverToLog = false,
      CancellationTokenSource cts = null)
    {
      string nameOfCopter = "";
      string outEx;
      if (!item.Name.Equals("LOGEX.BIN", StringComparison.OrdinalIgnoreCase))
      {
        if (saveName.Contains('_'))
        {
          outEx = Path.GetExtension(item.Name);
          saveName = saveName.Replace(outEx, "");
          nameOfCopter = saveName.Replace("Copter_", "");
          nameOfCopter = nameOfCopter.Split('_')[0];
        }
      }

      string filePath = null;
      if (savePath != null)
      {
        if (!Directory.Exists(savePath))
        {
          Directory.CreateDirectory(savePath);
        }

        if (!item.Name.Equals("LOGEX.BIN", StringComparison.OrdinalIgnoreCase))
        {
          if (saveName.Contains('_'))
          {
            saveName += ".ulg";
          }
        }

        filePath = Path.Combine(savePath, saveName);
      }

      var writeStream = new MemoryStream((int)item.Size);
      try
      {
        /* 获取日志文件 */
        if (!item.Name.Equals("LOGEX.BIN", StringComparison.OrdinalIgnoreCase))
        {
          if (saveName.Contains('_'))
          {
            outEx = Path.GetExtension(item.Name);
            bool isDone = false;

            while (!isDone)
            {
              var res = await GetLogEntry((ushort)_startNo, (ushort)_endNo, cts);

              if (res == null)
              {
                _endNo -= 20;
                if (res == null)
                {
                  return null;
                }
              }

              var log_data = await GetLogInner(item, cts);
              if (log_data == null)
              {
                _endNo -= 10;
                if (log_data == null)
                {
                  return null; //if this copter no reply: such as the timeout
                }
              }

              if (log_data.Length > 0)
              {
                log_data.Seek(0, SeekOrigin.Begin);
                log_data.CopyTo(writeStream);

                log_data.Dispose();
                log_data = null;
                isDone = true;
              }

              bConverToLog = false;
              _endNo ++;
              if (_endNo >= 7297)
              {
                isDone = true;
              }
            }
          }
          else
          {
            savePath += "log";
            if (!Directory.Exists(savePath))
            {
              Directory.CreateDirectory(savePath);
            }

            bool isDone = false;
            string tempStr = savePath; ;

            while (!isDone)
            {
              tempStr = tempStr + "/" + "temp";
              if (!Directory.Exists(tempStr))
              {
                Directory.CreateDirectory(tempStr);
                isDone = true;
              }
            }

            File.Copy(saveName, tempStr + "/" + saveName);
            string strTest = tempStr + "/" + saveName;

            byte[] data;
            using (FileStream reader = new FileStream(strTest, FileMode.Open))
            {
              data = new byte[reader.Length];
              reader.Read(data, 0, (int)reader.Length);

              reader.Dispose();
            }

            if (File.Exists(strTest))
            {
              File.Delete(strTest);
              Directory.Delete(tempStr);
            }

            writeStream.Write(data, 0, data.Length);
            writeStream.Flush();
            writeStream.Seek(0, SeekOrigin.Begin);
          }
        }

        /* 处理数据 */
        if (item.Name.Equals("LOGEX.BIN", StringComparison.OrdinalIgnoreCase))
        {
          var hasher = new MavlinkFileCrcHelper(item.ReqCount, item.Size);
          var data = new MemoryStream((int)item.Size);
          while (_queueLogData.TryDequeue(out var command))
          {
            hasher.Apply(command);

            int leftover;
            if (command.offset + command.count > item.Size)
            {
              leftover = (int)(item.Size - command.offset);
            }
            else
            {
              leftover = command.count;
            }

            if (leftover > 0)
            {
              data.Seek(command.offset, SeekOrigin.Begin);
              data.Write(command.data, 0, leftover);
            }
          }

          if (hasher.Crc != item.Crc)
          {
            return null;
          }
          data.Seek(0, SeekOrigin.Begin);
          data.CopyTo(writeStream);

          data.Dispose();
          data = null;
        }

        var nameOut = item.Name.ToUpper();
        if (nameOut.EndsWith(".BIN"))
        {
          byte[] data = writeStream.ToArray();
          var headersIndex = data.SelectMany((t, i) =>
          {
            if (i + 3 >= data.Length)
            {
              return new int[0];
            }
            if (data[i] == 0x0A && data[i + 1] == 0xAF && data[i + 2] == 0xC0 && data[i + 3] == 0xF0)
            {
              return new int[]
              {
                i
              };
            }
            return new int[0];
          }).ToArray();

          const int headerLen = 184;
          var dataLen = data.Length;
          var n = headersIndex.Length;
          if (n == 0)
          {
            /* Do nothing */
          }
          else if (n == 1)
          {
            var dataIndex = headersIndex[0] + headerLen;
            var copyLen = dataLen - dataIndex;
            if (copyLen > 0)
            {
              writeStream.Seek(headerLen, SeekOrigin.Begin);
              writeStream.Write(data, dataIndex, copyLen);
              writeStream.SetLength(writeStream.Position);
            }
          }
          else
          {
            writeStream.Seek(headerLen, SeekOrigin.Begin);

            var lastIndex = n - 1;
            var h = headersIndex[0];
            for (int i = 0; i < n; ++i)
            {
              var index = headersIndex[i];
              var bLen = index - h;
              if (i == lastIndex)
              {
                bLen = dataLen - h;
              }

              if (bLen > headerLen)
              {
                writeStream.Write(data, h + headerLen, bLen - headerLen);
              }

              h = index;
            }
            writeStream.SetLength(writeStream.Position);
          }

          var result = data.Count(b => b == 0xff);
          Trace.WriteLine($"Count of 0xff [{nameOfCopter}]: {result:N0}");
        }

        /* 将 GetLogEntry() 获取的日志直接保存成文件 */
        if (!item.Name.Equals("LOGEX.BIN", StringComparison.OrdinalIgnoreCase))
        {
          writeStream.Seek(0, SeekOrigin.Begin);
          var data = Util.ParseMavlinkLogTxt(writeStream, 'N', false);
          Util.SetUlgDataBufferToFile(data.Item2.ToArray(), filePath);
        }

        /* 转成 ulg 格式 */
        if (bConverToLog)
        {
          writeStream.Seek(0, SeekOrigin.Begin);
          var data = Util.ParseMavlinkLogTxt(writeStream, 'N', false);

          byte[] dataBuffer = Util.ToProcessForLog(data.Item2.ToArray());
          var ulgFilePath = Util.GenerateFilePathForLog(filePath, "ulg");
          filePath = ulgFilePath;

          Util.SetDataBufferToFileForLog(dataBuffer, filePath);

          byte[] gpsDataFirst = Util.GetDataFromTxtForGps(data.Item1.ToArray());
          var gpsPosFilepath = Util.GenerateFilePathForLog(filePath, "PosXYZ");

          Util.SetDataBufferToFileForLog(gpsDataFirst, gpsPosFilepath);

          if (!item.Name.Equals("LOGEX.BIN", StringComparison.OrdinalIgnoreCase))
          {
            outEx = Path.GetExtension(item.Name);
            try
            {
              /* 显示 PX4 日志 */
              Util.UlogFileAnalyseFortest(filePath, nameOfCopter, outEx);
            }
            catch (Exception ex)
            {
#if DEBUG
              throw ex;
#endif
            }
          }
        }
      }
      finally
      {
        if (writeStream != null)
        {
          writeStream.Dispose();
          writeStream = null;
        }
      }

      return filePath;
    }


    private async Task<mavlink_log_entry_t?> GetLogEntry(
      ushort startno = 0,
      ushort endno = ushort.MaxValue,
      CancellationTokenSource cts = null)
    {
      if (cts == null)
      {
        cts = new CancellationTokenSource();
      }

      var receiver = new mavlink_file_receiver_helper_t();
      receiver.timeout = 1500;
      receiver.queue = new BlockingCollection<MavLinkPacket>();

      Action<byte[], string> callback = (buffer, tag) =>
      {
        switch (tag)
        {
          case MSG_NAME.LOG_ENTRY: AnalyzeLogEntryPacket(buffer); break; /* 无人机提供所有日志文件的 ID、文件名称、文件大小、... */
        }
      };

      _mapLogEntry.Clear();
      this._startNo = startno;
      this._endNo = endno;
      LogEntryReceived += OnLogEntryReceived;
      mavlink_log_entry_t? retEntry = null;

      try
      {
        return await Task.Run(() =>
        {
          for (int i = this._startNo; i <= this._endNo; ++i)
          {
            /* 无人机应该立即回复 mavlink_log_entry_t 报文 */
            var retry = 0;
            for (; ; )
            {
              bool isSent = SendLogRequestEntry(IdOfGcs, 0, (ushort)i); /* 走 API 的请求 */

              /* 如果没有收到 mavlink_log_entry_t 报文，则重发，直到20次 */
              if (Util.WaitHandleWait(receiver.queue, receiver.timeout, command =>
              {
                if (_mapLogEntry.TryGetValue((int)command.id, out var entry))
                {
                  retEntry = entry;
                  _mapLogEntry.Clear();
                  return true;
                }
                return false;
              }))
              {
                break;
              }

              if (++retry >= 20 || !CopterOnlined || !isSent)
              {
                retEntry = null; /* 无回复的话，就置为 null，代表失败 */
                break;
              }
            }

            if (retEntry != null)
            {
              /* 已经收到 mavlink_log_entry_t 报文的话，就开始获取 mavlink_log_data_t */
              return retEntry;
            }

            if (retry > 3)
            {
              break;
            }
          }

          return null;
        }, cts.Token);
      }
      finally
      {
        _mapLogEntry.Clear();
        LogEntryReceived -= OnLogEntryReceived;
        receiver.queue.Dispose();
      }

      #region 本地附属函数
      void OnLogEntryReceived(object sender, byte[] e)
      {
        if (cts.IsCancellationRequested) return;
        callback(e, MSG_NAME.LOG_ENTRY);
      }
      #endregion
    }



    private async Task<MemoryStream> GetLogInner(LogFileListItem item, CancellationTokenSource cts)
    {
      if (cts == null)
      {
        cts = new CancellationTokenSource();
      }

      uint size = item.Size;

      while (!_queueLogData.IsEmpty)
      {
        _queueLogData.TryDequeue(out var _retriever1);
      }

      var writeStream = new MemoryStream();
      Action<byte[], string> callback = (buffer, tag) =>
      {
        switch (tag)
        {
          case MSG_NAME.LOG_ENTRY:
            AnalyzeLogEntryPacket(buffer);
            break;
          case MSG_NAME.LOG_DATA:
            AnalyzeLogDataPacket(buffer);
            break;
        }
      };

      LogDataReceived += OnLogDataReceived;
      try
      {
        return await Task.Run(async () =>
        {
          for (; ; )
          {
            uint end = size;
            int increase = 90;
            uint offset = (uint)writeStream.Length;

            while (offset < end)
            {
              if (cts.IsCancellationRequested)
              {
                writeStream.Dispose();
                return null;
              }

              uint remainder = end - offset;
              if (remainder < 90)
                increase = (int)remainder;

              SendLogRequestData(IdOfGcs, 0, offset, (uint)increase);

              int retry = 0;
              int resent = 0;
              while (!_queueLogData.TryPeek(out var _retriever))
              {
                if (cts.IsCancellationRequested)
                {
                  writeStream.Dispose();
                  return null;
                }

                await Task.Delay(9);
                if (++retry >= 50)
                {
                  /* 重发20次仍无回复，返回 null */
                  if (++resent > 20)
                  {
                    writeStream.Dispose();
                    return null;
                  }
                  retry = 0;
                  SendLogRequestData(IdOfGcs, 0, offset, (uint)increase);
                }
              }

              if (remainder >= 90)
                offset += 90;
              else
                offset += remainder;

              System.Diagnostics.Trace.WriteLine(
                $"Every Second Received Count: {_preCount}. No: {writeStream.ToArray().Length}; Offset: {offset}; Size: {size}");

              while (_queueLogData.TryDequeue(out var command))
              {
                int leftover;
                if (command.offset + command.count > size)
                {
                  leftover = (int)(size - command.offset);
                }
                else
                {
                  leftover = command.count;
                }

                if (leftover > 0)
                {
                  writeStream.Seek(command.offset, SeekOrigin.Begin);
                  writeStream.Write(command.data, 0, leftover);
                }

                writeStream.Flush();
              }
            }

            if (writeStream.Length >= size)
            {
              writeStream.Seek(0, SeekOrigin.Begin);
              return writeStream;
            }
          }
        }, cts.Token);
      }
      finally
      {
        LogDataReceived -= OnLogDataReceived;
        while (!_queueLogData.IsEmpty)
        {
          _queueLogData.TryDequeue(out var _retriever2);
        }
      }

      #region 本地附属函数
      void OnLogDataReceived(object sender, byte[] e)
      {
        if (cts.IsCancellationRequested) return;
        callback(e, MSG_NAME.LOG_DATA);
      }
      #endregion
    }


    readonly List<CompassBean> _datacompass1 = new List<CompassBean> { };
    readonly List<CompassBean> _datacompass2 = new List<CompassBean> { };


    byte _buff = 0;

    float COMPASS_OFS2_X;
    float COMPASS_OFS2_Y;
    float COMPASS_OFS2_Z;

    private float _firstDataOfsX;//为了保证进入校准之前和进入校准之后，ofs值是一致的
    private float _firstDataOfsY;
    private float _firstDataOfsZ;
    private float _newOffsetX;//写入飞控的值
    private float _newOffsetY;
    private float _newOffsetZ;
    private float _newOffset2X;//写入飞控的值
    private float _newOffset2Y;
    private float _newOffset2Z;
    private double _tempmagmax1 = 0;//指南针最大椭圆长轴长度
    private double _tempmagmax2;//指南针最大椭圆长轴长度
    private double _tempmagmin1 = 0;
    private double _tempmagmin2;


    private double _pre1;
    private double _pre2;


    private bool _writeValueFlag = false;
    private bool _writeValueFlag2 = false;
    private CompassCalibrationStepState _CompassCalibrationStep;
    private double _deviationBefore;
    private double _deviationAfter;
    private bool _isPassedForCalibration;//这个为了点击“重新开始校准后，第二个状态显示的是"重新开始校准”而设置的
    private bool _isCalculation = false;
    private CompassBean _lastCompassValue;

    private bool _isCalibrating = false;

    private readonly List<FixedItem> _horizontalEllipseItems;
    private readonly List<FixedItem> _verticalEllipseItems;

    private List<FixedItem> HorizontalEllipseItems { get { return _horizontalEllipseItems; } }
    private List<FixedItem> VerticalEllipseItems { get { return _verticalEllipseItems; } }
    private EventHandler<CalibratingCompassEventArgs> _calibratingCompass;
    public event EventHandler<CalibratingCompassEventArgs> CalibratingCompass
    {
      remove
      {
        EventHandler<CalibratingCompassEventArgs> eventHandler = _calibratingCompass;
        EventHandler<CalibratingCompassEventArgs> eventHandler2;

        do
        {
          eventHandler2 = eventHandler;

          eventHandler = System.Threading.Interlocked.CompareExchange(
            ref _calibratingCompass,
            (EventHandler<CalibratingCompassEventArgs>)Delegate.Remove(eventHandler2, value),
            eventHandler);
        } while (eventHandler != eventHandler2);
      }
      add
      {
        EventHandler<CalibratingCompassEventArgs> eventHandler = _calibratingCompass;
        EventHandler<CalibratingCompassEventArgs> eventHandler2;

        do
        {
          eventHandler2 = eventHandler;

          eventHandler = System.Threading.Interlocked.CompareExchange(
            ref _calibratingCompass,
            (EventHandler<CalibratingCompassEventArgs>)Delegate.Combine(eventHandler2, value),
            eventHandler);
        } while (eventHandler != eventHandler2);
      }
    }
    public async void StartCalibratingCompass()
    {
      /* 进入校准前获得开机时指南针的值 */
      foreach (var copter in VManager.GetAllCopters())
      {
        var parm = await copter.UavPublicParamsGet("COMPASS_OFS2_X_h");
        float.TryParse(parm.Value, out COMPASS_OFS2_X);

        parm = await copter.UavPublicParamsGet("COMPASS_OFS2_Y_h");
        float.TryParse(parm.Value, out COMPASS_OFS2_Y);

        parm = await copter.UavPublicParamsGet("COMPASS_OFS2_Z_h");
        float.TryParse(parm.Value, out COMPASS_OFS2_Z);
      }

      SensorDataReceived += new EventHandler(Copter_SensorDataReceived);
      ScaleImu2Received += new EventHandler(Copter_ScaleImu2Received);
      SensorOffsetsReceived += new EventHandler(Copter_SensorOffsetsReceived);
    }

    public void StopCalibratingCompass()
    {
      if (_isCalibrating == true)
        FinishCalibrate();
      else
      {
        SensorDataReceived -= new EventHandler(Copter_SensorDataReceived);
        ScaleImu2Received -= new EventHandler(Copter_ScaleImu2Received);
        SensorOffsetsReceived -= new EventHandler(Copter_SensorOffsetsReceived);
      }

      _CompassCalibrationStep = CompassCalibrationStepState.Cancel;
      _calibratingCompass?.Invoke(this, new CalibratingCompassEventArgs() { FixedItems = this.VerticalEllipseItems, State = _CompassCalibrationStep });
    }

    private async void FinishCalibrate()
    {
      await Task.Delay(500);
      /* 写入飞控 */
      foreach (var copter in VManager.GetAllCopters())
      {
        await copter.UavPublicParamSet("COMPASS_OFS2_X_h", this._newOffset2X.ToString("F2"));
        await copter.UavPublicParamSet("COMPASS_OFS2_Y_h", this._newOffset2Y.ToString("F2"));
        await copter.UavPublicParamSet("COMPASS_OFS2_Z_h", this._newOffset2Z.ToString("F2"));

        await copter.GotBoolLoaderAsync(new byte[] { }, 3, 4, (byte)CmdId.CALIBRATE_DISCOMPASS, -1);
        this.StopCalibratingCompass();
      }
    }

    private async void DrawCompassData(CompassBean data, ICopter copter)
    {
      int buf = this._buff;
      CalToByte(data, true);
      if (((this._buff & (1 << 0)) > 0) && ((buf & (1 << 0)) <= 0) ||
        ((this._buff & (1 << 1)) > 0) && ((buf & (1 << 1)) <= 0) ||
        ((this._buff & (1 << 2)) > 0) && ((buf & (1 << 2)) <= 0) ||
        ((this._buff & (1 << 3)) > 0) && ((buf & (1 << 3)) <= 0)
        )
        await copter.GotBoolLoaderAsync(new byte[] { }, 1, 4, (byte)CmdId.CALIBRATE_DISCOMPASS, -1);

      buf = this._buff;
      CalToByte(data, false);
      if (((this._buff & (1 << 4)) > 0) && ((buf & (1 << 4)) <= 0) ||
        ((this._buff & (1 << 5)) > 0) && ((buf & (1 << 5)) <= 0) ||
        ((this._buff & (1 << 6)) > 0) && ((buf & (1 << 6)) <= 0) ||
        ((this._buff & (1 << 7)) > 0) && ((buf & (1 << 7)) <= 0)
        )
        await copter.GotBoolLoaderAsync(new byte[] { }, 2, 4, (byte)CmdId.CALIBRATE_DISCOMPASS, -1);
    }

    private void CalToByte(CompassBean data, bool isHorizontal)
    {
      int xoy;
      if (isHorizontal == true)
        xoy = (int)((-Math.Atan2(data.xmag, data.ymag) / Math.PI) * 45) * 4;
      else
        xoy = (int)((Math.Atan2(data.ymag, data.zmag) / Math.PI) * 45) * 4;  //返回 Y/Z 的反正切
      double degree = (int)((xoy / 5.625)) * 5.625;
      double sinx_xoy = Math.Sin(degree * Math.PI / 180);
      double siny_yoz = Math.Sin(degree * Math.PI / 180);
      double cosy_xoy = Math.Cos(degree * Math.PI / 180);

      if (xoy < 0)
        xoy = xoy + 360; //to make value from 0~359

      int deg10 = (int)(xoy / 6);
      if (isHorizontal == true)
      {
        int index = HorizontalEllipseItems.Count - 1 - deg10;
        if (index < HorizontalEllipseItems.Count)
          HorizontalEllipseItems[index].IsEnabled = true;

        if (sinx_xoy > 0.995)
          this._buff |= 0x01;
        if (cosy_xoy > 0.995)
          this._buff |= 0x02;
        if (sinx_xoy < -0.995)
          this._buff |= 0x04;
        if (cosy_xoy < -0.995)
          this._buff |= 0x08;

        _calibratingCompass?.Invoke(this, new CalibratingCompassEventArgs() { State = _CompassCalibrationStep, FixedItems = HorizontalEllipseItems });
      }
      else
      {
        if (deg10 < VerticalEllipseItems.Count)
          VerticalEllipseItems[deg10].IsEnabled = true;
        if (siny_yoz > 0.995)
          this._buff |= 0x10;
        if (cosy_xoy > 0.995)
          this._buff |= 0x20;
        if (siny_yoz < -0.995)
          this._buff |= 0x40;
        if (cosy_xoy < -0.995)
          this._buff |= 0x80;

        _calibratingCompass?.Invoke(this, new CalibratingCompassEventArgs() { State = _CompassCalibrationStep, FixedItems = VerticalEllipseItems });
      }
    }

    private void WriteValue(ICopter copter)
    {
      double xAll = 0;
      double yAll = 0;
      double zAll = 0;
      double xyAll = 0;
      double xzAll = 0;
      double yzAll = 0;
      double xM = 0;
      double yM = 0;
      double zM = 0;
      double xxM = 0;
      double yyM = 0;
      double zzM = 0;
      double xyzM = 0;
      double sizeArr = 0;

      var arr = _datacompass1.ToArray();

      //校准使用的数据量
      int pointCount = arr.Length;
      double temppmax1 = Math.Sqrt(Math.Pow(arr[0].xmag, 2) + Math.Pow(arr[0].ymag, 2) + Math.Pow(arr[0].zmag, 2));
      double temppmin1 = Math.Sqrt(Math.Pow(arr[0].xmag, 2) + Math.Pow(arr[0].ymag, 2) + Math.Pow(arr[0].zmag, 2));

      foreach (var item in arr)
      {
        double cb = Math.Sqrt(Math.Pow(item.xmag, 2) + Math.Pow(item.ymag, 2) + Math.Pow(item.zmag, 2));
        if (cb < temppmin1) temppmin1 = cb;
        if (cb > temppmax1) temppmax1 = cb;

        xAll += Math.Pow(item.xmag, 2);
        yAll += Math.Pow(item.ymag, 2);
        zAll += Math.Pow(item.zmag, 2);
        xyAll += item.xmag * item.ymag;
        xzAll += item.xmag * item.zmag;
        yzAll += item.ymag * item.zmag;
        xM += item.xmag;
        yM += item.ymag;
        zM += item.zmag;
        sizeArr = item.xmag * item.xmag + item.ymag * item.ymag + item.zmag * item.zmag;
        xxM += item.xmag * sizeArr;
        yyM += item.ymag * sizeArr;
        zzM += item.zmag * sizeArr;
        xyzM += (-sizeArr);
      }

      var mMatrix = MatrixUtil.InverseMatrix(new double[,] 
        {
          {xAll,xyAll,xzAll,-xM},
          {xyAll,yAll,yzAll,-yM},
          {xzAll,yzAll,zAll,-zM},
          {-xM,-yM,-zM,pointCount}
        }, 4);

      var x = (xxM * mMatrix[0, 0] + yyM * mMatrix[0, 1] + zzM * mMatrix[0, 2] + xyzM * mMatrix[0, 3]) / 2;
      var y = (xxM * mMatrix[1, 0] + yyM * mMatrix[1, 1] + zzM * mMatrix[1, 2] + xyzM * mMatrix[1, 3]) / 2;
      var z = (xxM * mMatrix[2, 0] + yyM * mMatrix[2, 1] + zzM * mMatrix[2, 2] + xyzM * mMatrix[2, 3]) / 2;


      double temppmax2;
      double temppmin2 = temppmax2 = Math.Sqrt(Math.Pow(arr[0].xmag - x, 2) + Math.Pow(arr[0].ymag - y, 2) + Math.Pow(arr[0].zmag - z, 2));
      foreach (var item in arr)
      {
        double cb = Math.Sqrt(Math.Pow(item.xmag - x, 2) + Math.Pow(item.ymag - y, 2) + Math.Pow(item.zmag - z, 2));
        if (cb < temppmin2) temppmin2 = cb;
        if (cb > temppmax2) temppmax2 = cb;
      }


      this._newOffsetX = (float)(_firstDataOfsX - x);
      this._newOffsetY = (float)(_firstDataOfsY - y);
      this._newOffsetZ = (float)(_firstDataOfsZ - z);
      this._tempmagmax1 = temppmax1;
      this._tempmagmax2 = temppmax2;
      this._tempmagmin1 = temppmin1;
      this._tempmagmin2 = temppmin2;

      this._writeValueFlag = true;

      WriteValueAsync(copter);
    }

    private void WriteValueAsync(ICopter copter)
    {
      Task.Run(async () =>
      {
        await copter.UavPublicParamSet("COMPASS_OFS_X_h", this._newOffsetX.ToString("F2"));
        await copter.UavPublicParamSet("COMPASS_OFS_Y_h", this._newOffsetY.ToString("F2"));
        await copter.UavPublicParamSet("COMPASS_OFS_Z_h", this._newOffsetZ.ToString("F2"));

        _deviationBefore = Math.Round((this._tempmagmax1 - this._tempmagmin1) / this._tempmagmax1, 3);
        this._pre1 = _deviationBefore;
        _deviationAfter = Math.Round((this._tempmagmax2 - this._tempmagmin2) / this._tempmagmax2, 3);
        this._pre2 = _deviationAfter;
        this._isCalculation = true;

        this._isPassedForCalibration = true;
        await Task.Delay(1000);
        this.StopCalibratingCompass();
      });
    }

    private void WriteValue2(ICopter copter)
    {
      double xAll = 0;
      double yAll = 0;
      double zAll = 0;
      double xyAll = 0;
      double xzAll = 0;
      double yzAll = 0;
      double xM = 0;
      double yM = 0;
      double zM = 0;
      double xxM = 0;
      double yyM = 0;
      double zzM = 0;
      double xyzM = 0;
      double sizeArr = 0;

      var arr = _datacompass2.ToArray();

      //校准使用的数据量
      int pointCount = arr.Length;
      double temppmax1 = Math.Sqrt(Math.Pow(arr[0].xmag, 2) + Math.Pow(arr[0].ymag, 2) + Math.Pow(arr[0].zmag, 2));
      double temppmin1 = Math.Sqrt(Math.Pow(arr[0].xmag, 2) + Math.Pow(arr[0].ymag, 2) + Math.Pow(arr[0].zmag, 2));

      foreach (var item in arr)
      {
        double cb = Math.Sqrt(Math.Pow(item.xmag, 2) + Math.Pow(item.ymag, 2) + Math.Pow(item.zmag, 2));

        if (cb < temppmin1) temppmin1 = cb;
        if (cb > temppmax1) temppmax1 = cb;

        xAll += Math.Pow(item.xmag, 2);
        yAll += Math.Pow(item.ymag, 2);
        zAll += Math.Pow(item.zmag, 2);
        xyAll += item.xmag * item.ymag;
        xzAll += item.xmag * item.zmag;
        yzAll += item.ymag * item.zmag;
        xM += item.xmag;
        yM += item.ymag;
        zM += item.zmag;
        sizeArr = item.xmag * item.xmag + item.ymag * item.ymag + item.zmag * item.zmag;
        xxM += item.xmag * sizeArr;
        yyM += item.ymag * sizeArr;
        zzM += item.zmag * sizeArr;
        xyzM += (-sizeArr);
      }

      var mMatrix = MatrixUtil.InverseMatrix(new double[,] 
        {
          {xAll,xyAll,xzAll,-xM},
          {xyAll,yAll,yzAll,-yM},
          {xzAll,yzAll,zAll,-zM},
          {-xM,-yM,-zM,pointCount}
        }, 4);

      var x = (xxM * mMatrix[0, 0] + yyM * mMatrix[0, 1] + zzM * mMatrix[0, 2] + xyzM * mMatrix[0, 3]) / 2;
      var y = (xxM * mMatrix[1, 0] + yyM * mMatrix[1, 1] + zzM * mMatrix[1, 2] + xyzM * mMatrix[1, 3]) / 2;
      var z = (xxM * mMatrix[2, 0] + yyM * mMatrix[2, 1] + zzM * mMatrix[2, 2] + xyzM * mMatrix[2, 3]) / 2;

      this._newOffset2X = (float)(COMPASS_OFS2_X - x);
      this._newOffset2Y = (float)(COMPASS_OFS2_Y - y);
      this._newOffset2Z = (float)(COMPASS_OFS2_Z - z);

      this._writeValueFlag2 = true;

      WriteValue2Async(copter);
    }

    private async void WriteValue2Async(ICopter copter)
    {
      await copter.UavPublicParamSet("COMPASS_OFS2_X_h", this._newOffset2X.ToString("F2"));
      await copter.UavPublicParamSet("COMPASS_OFS2_Y_h", this._newOffset2Y.ToString("F2"));
      await copter.UavPublicParamSet("COMPASS_OFS2_Z_h", this._newOffset2Z.ToString("F2"));
    }

    //检查水平采集当前方位时是否倾斜
    private bool CheckIfIsHorizontal(CompassBean data)
    {
      return (((data.zacc / Math.Sqrt((data.zacc * data.zacc) + (data.xacc * data.xacc) + (data.yacc * data.yacc))) > -1.1
        && (data.zacc / Math.Sqrt((data.zacc * data.zacc) + (data.xacc * data.xacc) + (data.yacc * data.yacc))) < -0.9) ? true : false);
    }

    //检查竖直采集当前方位时是否倾斜
    private bool CheckIfIsVertical(CompassBean data)
    {
      return (((data.xacc / Math.Sqrt((data.zacc * data.zacc) + (data.xacc * data.xacc) + (data.yacc * data.yacc))) > -1.1
        && (data.xacc / Math.Sqrt((data.zacc * data.zacc) + (data.xacc * data.xacc) + (data.yacc * data.yacc))) < -0.9) ? true : false);
    }

    private void Copter_ScaleImu2Received(object sender, EventArgs e)
    {
      if (_CompassCalibrationStep == CompassCalibrationStepState.HorizontalCollect || _CompassCalibrationStep == CompassCalibrationStepState.VerticalCollect)
      {
        var copter = sender as ICopter;
        var data = new CompassBean((float)copter.AccX, (float)copter.AccY, (float)copter.AccZ, (float)copter.MagX, (float)copter.MagY, (float)copter.MagZ);
        _datacompass2.Add(data);
      }
    }

    private void Copter_SensorDataReceived(object sender, EventArgs e)
    {
      if (_CompassCalibrationStep == CompassCalibrationStepState.HorizontalCollect || _CompassCalibrationStep == CompassCalibrationStepState.VerticalCollect)
      {
        var copter = sender as ICopter;
        var data = new CompassBean((float)copter.AccX, (float)copter.AccY, (float)copter.AccZ, (float)copter.MagX, (float)copter.MagY, (float)copter.MagZ);
        if (_lastCompassValue == null || Math.Abs(_lastCompassValue.xmag - data.xmag) > 2 || Math.Abs(_lastCompassValue.ymag - data.ymag) > 2 || Math.Abs(_lastCompassValue.zmag - data.zmag) > 2)
        {
          _lastCompassValue = data;
          _datacompass1.Add(data);
          DrawCompassData(data, copter);
        }
      }
    }

    private void Copter_SensorOffsetsReceived(object sender, EventArgs e)
    {
      if (_CompassCalibrationStep == CompassCalibrationStepState.HorizontalCollect || _CompassCalibrationStep == CompassCalibrationStepState.VerticalCollect)
      {
        var copter = sender as ICopter;
        if (_firstDataOfsX == -1000) this._firstDataOfsX = copter.MagOftX;
        if (_firstDataOfsY == -1000) this._firstDataOfsY = copter.MagOftY;
        if (_firstDataOfsZ == -1000) this._firstDataOfsZ = copter.MagOftZ;
      }
    }

    /// <summary>
    /// CAN 通讯
    /// </summary>
    private async Task<byte[]> SendCANDataAsync(
        byte cmd, byte[] data, int dataLen,
        RequestNReplyContext context, int millisecondsTimeout)
    {
      if (context == null) context = _canReqNRlyMgr.BorrowContext();

      byte[] retBuffer = null;
      var waitHandle = new ManualResetEvent(false);
      EventHandler<byte[]> callback = (copter, buffer) =>
      {
        retBuffer = buffer;
        waitHandle.Set();
      };
      Action onTimeout = () => { retBuffer = null; };

      CanCommReceived += callback;
      return await Task.Run(() =>
      {
        try
        {
          /* 发送数据 */
          CopterControl.API_CAN_communicate((byte)context.Id, data, (byte)dataLen);
          while (!waitHandle.WaitOne(millisecondsTimeout))
          {
            /* 重发 */
            onTimeout();
            if (++context.RetryCount < 3)
            {
              CommonLogger.Get($"droneID#{context.DroneId}").Debug(
              $"No reply and retry count = {context.RetryCount}. Id={context.Id}");
              CopterControl.API_CAN_communicate((byte)context.Id, data, (byte)dataLen);
              continue;
            }
            break; // 3次重发到达后，退出
          }

          if (retBuffer == null)
          {
            throw new TimeoutException($"No reply and retry count = {context.RetryCount}. Id={context.Id}");
          }

          return retBuffer;
        }
        finally
        {
          CanCommReceived -= callback;
          _canReqNRlyMgr.ReturnContext(context);
        }
      });
    }

    public async Task<byte[]> GetCANDataAsync(byte cmd, byte[] data, int dataLen, int millisecondsTimeout = 5000)
    {
      var context = _canReqNRlyMgr.BorrowContext();
      context.DroneId = DroneId.SRC();
      dynamic structMessage = new
      {
        head1 = CONSTANT.CAN_PACK_HEAD1,
        head2 = CONSTANT.CAN_PACK_HEAD2,
        packType = CONSTANT.CAN_PACK_TYPE_RC_REQUEST,
        droneId = context.DroneId,
        cmdLen = (byte)dataLen,
        cmd = cmd,
        data = data,
        packId = context.Id
      };

      byte[] dataArray = Util.StructToBytes(structMessage);
      byte[] retBuffer = await SendCANDataAsync(cmd, dataArray, dataLen + 4, context, millisecondsTimeout);

      return retBuffer;
    }


    public async Task<IEnumerable<LoadDevice>> GetLoadVersionAsync(int millisecondsTimeout = 5000)
    {
      /* (Step 1)(Gets count of load devices) */
      _retryGetVersion = 0;

      var count = (byte)0;
      byte[] ret;
      for (; ; )
      {
        try
        {
          ret = await GetCANDataAsync((byte)CmdId.GET_LOAD_VERSION, new byte[] { CONSTANT.CAN_CMD_LOAD_VERSION_TYPE_NUM }, 2, millisecondsTimeout);
        }
        catch (TimeoutException)
        {
          ret = null;
        }
        if (ret == null && ++_retryGetVersion < 3)
        {
          await Task.Delay(1000);
          continue;
        }

        break;
      }

      if (ret != null)
      {
        if (ret[1] != (byte)CmdId.GET_LOAD_VERSION)
        {
          throw new InvalidOperationException();
        }
        else
        {
          count = ret[2];
        }
      }
      else
      {
        return null;
      }

      /* (Step 2)(Gets load devices) */
      _retryGetVersion = 0;
      var devices = new List<LoadDevice>();

      for (byte i = 0; i <= count; ++i)
      {
        try
        {
          ret = await GetCANDataAsync((byte)CmdId.GET_LOAD_VERSION, new byte[] { CONSTANT.CAN_CMD_LOAD_VERSION_TYPE_OTHER, i }, 2, millisecondsTimeout);
        }
        catch (TimeoutException)
        {
          ret = null;
        }
        if (ret != null)
        {
          if (ret[1] != (byte)CmdId.GET_LOAD_VERSION)
          {
            throw new InvalidOperationException();
          }
          else
          {
            if (i == 0)
            {
              continue;
            }

            if (i == 3)
            {
              /* 曲线算法 */
              devices.Add(new LoadDevice((ECanDevice)ret[3], ret[4], ret[6], ret[5]));
            }
          }
        }
        else if (++_retryGetVersion < 3)
        {
          await Task.Delay(1000);
          --i;
        }
        else
        {
          break;
        }
      }

      return devices;
    }

    public class LoadDevice
    {
      public readonly ECanDevice Device;
      public readonly byte GapCount;
      public readonly byte PatchNo;
      public readonly byte MajorVersionNo;
      public LoadDevice(ECanDevice device, byte gapCount, byte patchNo, byte majorVersionNo)
      {
        this.Device = device;
        this.GapCount = gapCount;
        this.PatchNo = patchNo;
        this.MajorVersionNo = majorVersionNo;
      }
    }

    /// <summary>
    /// Client 可以断定特定端的软件默认会执行校准舵机的请求。
    /// </summary>
    public async Task<bool> CalibrateBallPTZ(bool isTransferred, int millisecondsTimeout = 1500)
    {
      var context = _canReqNRlyMgr.BorrowContext();
      context.DroneId = DroneId.SRC();
      dynamic structMessage = new
      {
        head1 = CONSTANT.CAN_PACK_HEAD1,
        head2 = CONSTANT.CAN_PACK_HEAD2,
        packType = CONSTANT.CAN_PACK_TYPE_RC_REQUEST,
        droneId = context.DroneId,
        cmdLen = 1,
        cmd = (byte)CmdId.SERVOS_CALIBRATION,
        data = new byte[] { (byte)(isTransferred ? 1 : 0) },
        packId = context.Id
      };

      byte[] dataArray = Util.StructToBytes(structMessage);
      await SendCANDataAsync((byte)CmdId.SERVOS_CALIBRATION, dataArray, 5, context, millisecondsTimeout);

      return true; // 总是返回true
    }
  }
}
