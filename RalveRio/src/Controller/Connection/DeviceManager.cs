/*
 * Keeps one process-wide manager of the Android devices reported by the local adb server.
 * InitAdbServerAsync starts the server, checks that its TCP port accepts connections, wires a
 * DeviceMonitor and scans the devices already attached, reporting a progress percentage at each
 * stage. Monitor callbacks go through NotifyDeviceEvent into AddOrUpdateDevice or RemoveDevice,
 * which maintain the serial-keyed _DEVICES cache and raise DeviceAdded or DeviceRemoved. These
 * events are posted to the captured synchronization context when one exists. Each new device gets
 * an info-fetch task that is started once the device is Online, and GetDeviceInfoAsync runs these
 * fetches one at a time behind a semaphore. Dispose, also hooked to process exit and domain
 * unload, unhooks the monitor, cancels pending fetches and stops the adb server and every process
 * named adb.
 */
namespace RalveRio.Controller.Connection;

using AdvancedSharpAdbClient;
using AdvancedSharpAdbClient.Models;
using RalveRio.Model.Helper;
using RalveRio.Services;
using Shared.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
///     Android 设备管理器 — 基于 AdvancedSharpAdbClient
///     负责启动 ADB Server、设备连接/断开监听、设备缓存与设备信息获取。
///     遵循 IDisposable 模式，线程安全单例 + 懒加载。
/// </summary>
public sealed class DeviceManager : INotifyPropertyChanged, IDisposable
{
    #region 单例与线程安全

    // 线程安全的懒加载单例（LazyThreadSafetyMode.ExecutionAndPublication 确保原子初始化）
    private static readonly Lazy<DeviceManager> _LAZY_INSTANCE = new(() => new DeviceManager());
    /// <summary>
    /// The instance is built on first access, so the thread that first reads Instance decides which
    /// SynchronizationContext is captured for event dispatch.
    /// </summary>
    public static DeviceManager Instance => _LAZY_INSTANCE.Value;

    #endregion

    #region 属性通知 (INotifyPropertyChanged)

    /// <summary>
    /// Every call in this class passes the name of Devices, so bound views re-read the whole
    /// snapshot; the event is raised synchronously on the calling thread.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #endregion

    #region 事件定义

    /// <summary>新设备加入时触发。</summary>
    public event EventHandler<JDeviceEventArgs>? DeviceAdded;

    /// <summary>设备连接事件处理完成后触发。</summary>
    private event EventHandler<DeviceEventArgs>? DeviceConnected;

    /// <summary>设备断开事件处理完成后触发。</summary>
    private event EventHandler<DeviceEventArgs>? DeviceDisconnectedInternal;

    /// <summary>设备状态变化事件处理完成后触发。</summary>
    private event EventHandler<DeviceEventArgs>? DeviceChangedInternal;

    /// <summary>设备数据发生更新时触发。</summary>
    public event EventHandler<JDeviceEventArgs>? DeviceUpdated;

    /// <summary>设备物理断开连接时触发。</summary>
    public event EventHandler<JDeviceEventArgs>? DeviceRemoved;

    /// <summary>初始化阶段进度事件 — 用于 UI 绑定进度条和提示文本。</summary>
    public event EventHandler<ProgressEventArgs>? ProgressChanged;

    #endregion

    #region 私有字段

    /// <summary>
    /// Shared client whose EndPoint feeds the monitor socket and which performs the initial scan;
    /// info fetching builds its own client instead.
    /// </summary>
    private readonly AdbClient _ADBCLIENT; // ADB 客户端实例（线程安全）
    /// <summary>
    /// Stays null until StartAdbServerAsync runs, which StopAdbServer tolerates through the
    /// null-conditional call.
    /// </summary>
    private AdbServer? _ADBSERVER; // ADB Server 实例
    /// <summary>
    /// Keyed by serial exactly as adb reports it, using the default comparer.
    /// </summary>
    private readonly ConcurrentDictionary<string, JDevice> _DEVICES; // 设备缓存（线程安全）
    private readonly SynchronizationContext? _UI_SYNC_CONTEXT; // UI 线程同步上下文（用于跨线程回调）
    /// <summary>
    /// A count of 1 means at most one GetDeviceInfoAsync body runs at a time; the others wait in
    /// WaitAsync.
    /// </summary>
    private readonly SemaphoreSlim _OPERATION_SEMAPHORE = new(1); // 互操作信号量：串行化 GetDeviceInfoAsync，防止并发 IProgress.Report() 导致被操作设备信息错乱
    /// <summary>
    /// Set once by StartDeviceMonitor, which returns early when it is already present; Dispose sets
    /// it back to null.
    /// </summary>
    private DeviceMonitor? _MONITOR; // 设备监视器实例
    /// <summary>
    /// Set only after all stages succeed, so a failed attempt leaves it false and
    /// InitAdbServerAsync can be called again.
    /// </summary>
    private bool _INITIALIZED; // 初始化标志
    /// <summary>
    /// Never reset, so after the first Dispose every later call returns immediately.
    /// </summary>
    private bool _DISPOSED; // 释放标志
    /// <summary>
    /// Resolves to an adb folder under the application base directory; StartAdbServerAsync refuses
    /// to start when this file is absent.
    /// </summary>
    private readonly string _ADB_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
        "adb", "adb.exe"); // ADB 可执行文件路径

    #endregion

    #region 公开属性

    /// <summary>已连接设备快照（按连接时间排序，序列号忽略大小写）。</summary>
    public IReadOnlyDictionary<string, JDevice> Devices =>
        _DEVICES.Where(kv => kv.Key != null && kv.Value != null)
            .OrderBy(kv => kv.Value.ConnectionTime)
            .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);

    #endregion

    #region 构造与析构

    /// <summary>
    ///     私有构造函数 — 确保外部无法直接实例化，仅能通过 Instance 属性获取单例。
    ///     构造函数内捕获 UI 同步上下文，用于后续事件的安全派发。
    /// </summary>
    private DeviceManager()
    {
        // Null when the first access happens on a thread without a context, and the event helpers
        // then invoke handlers directly on the raising thread.
        _UI_SYNC_CONTEXT = SynchronizationContext.Current;

        // 初始化 ADB 客户端（底层使用 TCP 端口 5037）
        _ADBCLIENT = new AdbClient();

        _DEVICES = new ConcurrentDictionary<string, JDevice>();

        // 注册进程退出时的自动清理处理器
        AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        // Both hooks call Dispose, and its _DISPOSED check keeps the cleanup from running twice
        // when both fire.
        AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;
    }

    /// <summary>进程退出时触发 — 统一执行 Dispose 清理</summary>
    private void OnProcessExit(object? sender, EventArgs e) => Dispose();

    /// <summary>AppDomain 卸载时触发 — 统一执行 Dispose 清理</summary>
    private void OnDomainUnload(object? sender, EventArgs e) => Dispose();

    #endregion

    #region 公开 API

    /// <summary>
    ///     初始化 ADB Server — 要求工具文件已预先就绪。
    ///     如果检测到 ADB 可执行文件缺失，将抛出异常。
    /// </summary>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>初始化是否成功</returns>
    public async Task<bool> InitAdbServerAsync(CancellationToken cancellationToken)
    {
        // After a successful run, later calls skip every stage and raise no progress events.
        if (_INITIALIZED) return true;

        // The percentages 35, 55, 70, 85, 95 and 100 are raised synchronously on the thread
        // running this method, not through the UI context.
        try
        {
            // 阶段 1: 启动 ADB Server（带重试）
            ReportProgress(LocService.GetString("manager.progress.preparing_core"), 35);
            // Allows up to 5 start attempts with 1.5 seconds between failed ones.
            await StartAdbServerAsync(5, TimeSpan.FromSeconds(1.5), cancellationToken);

            // 阶段 2: 建立到 ADB Server 的 TCP 连接
            ReportProgress(LocService.GetString("manager.progress.connecting_server"), 55);
            // This only proves that the server accepts a connection on its port; the probe socket
            // is closed right after connecting.
            await EstablishTcpConnectionAsync();

            // 阶段 3: 创建设备监视器
            ReportProgress(LocService.GetString("manager.progress.monitoring"), 70);
            // Handlers are attached before Start, so changes the monitor reports as soon as it
            // starts reach this class.
            StartDeviceMonitor();

            // 阶段 4: 后台启动事件监听线程
            ReportProgress(LocService.GetString("manager.progress.starting_monitor"), 85);
            // Start runs on a pool thread, so any blocking work it does while opening its
            // connection does not hold the caller.
            await Task.Run(() => _MONITOR.Start());

            // 阶段 5: 快照扫描当前已连设备
            ReportProgress(LocService.GetString("manager.progress.scanning_devices"), 95);
            // Runs after the monitor has started; a device reported by both paths passes through
            // AddOrUpdateDevice again, which updates the cached entry rather than adding a second
            // one.
            ScanCurrentDevices();

            _INITIALIZED = true;

            // This is the only report with isCompleted set to true.
            ReportProgress(LocService.GetString("manager.progress.ready"), 100, true);

            return true;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "ADB 初始化失败");
            // The error is logged and rethrown. In that case no progress report with isCompleted = true
            // is sent.
            throw;
        }
    }

    #endregion

    #region 核心管理逻辑

    /// <summary>
    ///     启动 ADB Server，失败时按指定间隔重试
    /// </summary>
    private async Task StartAdbServerAsync(int maxRetries, TimeSpan retryDelay, CancellationToken cancellationToken)
    {
        // Each call creates a new server object, replacing any earlier one that StopAdbServer
        // would otherwise use.
        _ADBSERVER = new AdbServer();

        // Checked before the loop, so a missing executable fails at once without spending any
        // retries.
        if (!File.Exists(_ADB_PATH))
            throw new Exception("ADB 工具文件未就绪");

        // With 5 attempts and a 1.5 s delay, a failing server is asked to start up to 5 times.
        // A server that started, was already running or was restarted ends the loop at once.
        for (var i = 0; i < maxRetries; i++)
        {
            try
            {
                var result = await _ADBSERVER.StartServerAsync(_ADB_PATH, false, cancellationToken);
                // Any other result falls through to the delay and the next attempt; if the last
                // attempt also returns another result, the loop ends and the method returns
                // normally.
                if (result is StartServerResult.Started or StartServerResult.AlreadyRunning or StartServerResult.RestartedOutdatedDaemon) return;
                await Task.Delay(retryDelay);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Only a failure on the final attempt throws, wrapping the cause with the attempt
                // count; earlier failures wait retryDelay and try again.
                if (i == maxRetries - 1)
                    throw new Exception(string.Format("ADB Server 启动失败（已重试 {0} 次）", maxRetries), ex);
                await Task.Delay(retryDelay);
            }
        }
    }

    /// <summary>
    ///     建立到本地 ADB Server 的 TCP 连接
    /// </summary>
    private Task EstablishTcpConnectionAsync()
    {
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            // FromAsync turns the Begin/End pair into a task that completes with true on success,
            // while a SocketException from EndConnect surfaces as a faulted task instead of
            // reaching the catch below, which only sees errors thrown synchronously by
            // BeginConnect.
            return Task.Factory.FromAsync(socket.BeginConnect("127.0.0.1", AdbClient.AdbServerPort, null, null),
                r =>
                {
                    try
                    {
                        socket.EndConnect(r);
                        return true;
                    }
                    finally
                    {
                        // The socket is closed on success as well as on failure, so this probe
                        // never holds a connection.
                        socket.Close();
                    }
                });
        }
        catch (Exception ex)
        {
            socket.Close();
            throw new Exception("连接 ADB Server 失败", ex);
        }
    }

    /// <summary>
    ///     创建设备监视器，连接设备监视器中的事件处理到本类的私有方法
    /// </summary>
    private void StartDeviceMonitor()
    {
        try
        {
            if (_MONITOR != null) return;

            // The monitor gets its own AdbSocket to the client's endpoint, keeping its tracking
            // connection apart from the client's commands.
            _MONITOR = new DeviceMonitor(new AdbSocket(_ADBCLIENT.EndPoint));

            // 连接新设备
            _MONITOR.DeviceConnected += OnDeviceConnected;

            // 断开设备
            _MONITOR.DeviceDisconnected += OnDeviceDisconnected;

            // 设备状态变化
            _MONITOR.DeviceChanged += OnDeviceChanged;
        }
        catch (Exception ex)
        {
            throw new Exception("设备监视器启动失败", ex);
        }
    }

    /// <summary>
    ///     扫描当前已连接的设备列表（线程安全）
    /// </summary>
    private void ScanCurrentDevices()
    {
        try
        {
            // Queries the server once; each entry goes through the same add-or-update path as
            // monitor events, and the returned instance is discarded.
            foreach (var data in _ADBCLIENT.GetDevices())
                _ = AddOrUpdateDevice(data);
        }
        catch (Exception ex)
        {
            // A failure aborts the remaining entries and propagates out of InitAdbServerAsync,
            // leaving _INITIALIZED false.
            throw new Exception("扫描设备失败", ex);
        }
    }

    #endregion

    #region 设备操作实现

    /// <summary>
    ///     异步获取设备信息（串行执行）
    /// </summary>
    /// <param name="jDevice">Android 设备实例</param>
    /// <returns>同步任务</returns>
    private async Task GetDeviceInfoAsync(JDevice jDevice)
    {
        // 串行化互操作：等待上一个操作完成
        // 防止并发 GetDeviceInfoAsync 调用导致被操作设备信息串扰
        await _OPERATION_SEMAPHORE.WaitAsync();

        // 使用局部客户端实例
        var adbClient = new AdbClient();
        try
        {
            var deviceInfoService = new DeviceInfoService(adbClient);
            // Routes every info update on this device to a Devices change notification; since a
            // fetch task is started at most once, this normally subscribes once per device.
            jDevice.DeviceInfoReceived += OnDeviceInfoReceived;

            await deviceInfoService.GetDeviceInfoAsync(jDevice);
        }
        catch (OperationCanceledException)
        {
            LoggerService.LogInfo("设备信息获取已取消: " + jDevice?.DeviceData.Serial);
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "设备信息获取失败: " + jDevice?.DeviceData.Serial);
            // Notifies even on failure so views re-read the snapshot with whatever information the
            // device holds.
            OnPropertyChanged(nameof(Devices));
        }
        finally
        {
            // Released in finally, so a failed or cancelled fetch does not block the devices
            // queued behind it.
            _OPERATION_SEMAPHORE.Release();
        }
    }

    /// <summary>添加或更新设备（返回完整 JDevice 实例）</summary>
    private JDevice AddOrUpdateDevice(DeviceData deviceData)
    {
        // Both locals are set inside the AddOrUpdate delegates and read after it returns to decide
        // whether DeviceAdded is raised.
        var isNewDevice = false;
        JDevice? resultDevice = null;

        _DEVICES.AddOrUpdate(
            deviceData.Serial,
            _ =>
            {
                // 新建设备实例 + 预创建延迟的型号获取任务（不立即执行）
                var device = new JDevice
                {
                    DeviceData = deviceData,
                    ConnectionStatus = deviceData.State,
                    ConnectionTime = DateTime.Now
                };
                // The task is created unstarted and kept on the device; its Created status later
                // tells the update branch that it has not run yet.
                var task = device.CreateFetchTask(() => GetDeviceInfoAsync(device));

                // 仅在状态为 Online 时启动拉取
                if (deviceData.State == DeviceState.Online)
                    task.Start();

                isNewDevice = true;
                resultDevice = device;
                return device;
            },
            (_, jDevice) =>
            {
                // 更新已有设备的基础属性
                jDevice.DeviceData = deviceData;
                // ConnectionTime is left untouched, so the order in Devices keeps the time the
                // device was first seen.
                jDevice.ConnectionStatus = deviceData.State;
                resultDevice = jDevice;

                // Only a task that has not been started yet is started, once the device is Online.
                if (deviceData.State == DeviceState.Online && jDevice.InfoFetchTask?.Status == TaskStatus.Created)
                    jDevice.InfoFetchTask.Start();

                return jDevice;
            });

        // Updates of existing entries raise neither the Devices notification nor DeviceAdded here.
        if (isNewDevice)
        {
            OnPropertyChanged(nameof(Devices));
            DispatchToUiThread(new JDeviceEventArgs(resultDevice), DeviceAdded);
        }

        return resultDevice;
    }

    /// <summary>移除断开设备</summary>
    private void RemoveDevice(string serial)
    {
        try
        {
            // 移除时取消其关联的 CancellationTokenSource
            if (_DEVICES.TryRemove(serial, out var device))
            {
                // Cancel only signals the device's token; the fetch task is not awaited, and the
                // entry is already gone from the cache.
                device.InfoFetchCancellation?.Cancel();
                OnPropertyChanged(nameof(Devices));

                // The removed instance is handed to listeners so they receive its last known
                // state.
                DispatchToUiThread(new JDeviceEventArgs(device), DeviceRemoved);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged rather than thrown back into the monitor's callback.
            LoggerService.LogError(ex, "移除设备失败: " + serial);
        }
    }

    #endregion

    #region 进度通知

    /// <summary>
    /// Raised synchronously on the caller's thread, so UI handlers must tolerate being called off
    /// the UI thread.
    /// </summary>
    private void ReportProgress(string status, int percent, bool isCompleted = false) =>
        ProgressChanged?.Invoke(this, new ProgressEventArgs(status, percent, isCompleted));

    #endregion

    #region 事件处理器（ADB Server 事件）

    /// <summary>处理底层的设备连接事件</summary>
    /// <param name="sender">事件触发源</param>
    /// <param name="e">设备连接事件参数 - 包含 DeviceData</param>
    private void OnDeviceConnected(object? sender, DeviceDataEventArgs e) =>
        NotifyDeviceEvent(e.Device, DeviceConnected, d => AddOrUpdateDevice(d));

    /// <summary>处理底层的设备断开事件 - 需要提取设备序列号</summary>
    /// <param name="sender">事件触发源</param>
    /// <param name="e">设备断开事件参数 - 包含 DeviceData</param>
    private void OnDeviceDisconnected(object? sender, DeviceDataEventArgs e) =>
        NotifyDeviceEvent(e.Device, DeviceDisconnectedInternal, d => RemoveDevice(d.Serial));

    /// <summary>处理底层的设备状态变化</summary>
    /// <param name="sender">事件触发源</param>
    /// <param name="e">设备信息（状态变更）- 包含 DeviceData</param>
    private void OnDeviceChanged(object? sender, DeviceDataEventArgs e) =>
        NotifyDeviceEvent(e.Device, DeviceChangedInternal, d => AddOrUpdateDevice(d));

    /// <summary>内部方法 - 跨线程安全触发事件处理器（自动切换 UI 同步上下文）</summary>
    private void NotifyDeviceEvent(DeviceData data, EventHandler<DeviceEventArgs>? evt,
        Action<DeviceData> handler)
    {
        // The handler runs first, so the cache already reflects the change when the internal
        // event's listeners run.
        try
        {
            // 1. 调用处理器（更新内部状态）
            handler(data);

            // 2. 构建事件参数
            var args = new DeviceEventArgs(data);

            // 3. 存在同步上下文时委派到 UI 线程，否则直接触发
            if (_UI_SYNC_CONTEXT != null)
                _UI_SYNC_CONTEXT.Post(_ => evt?.Invoke(this, args), null);
            else
                evt?.Invoke(this, args);
        }
        catch (Exception ex)
        {
            // An exception from the handler skips the event for that change and is only logged, so
            // the monitor keeps delivering later changes.
            LoggerService.LogError(ex, "设备事件派发失败");
        }
    }

    /// <summary>内部方法 - 跨线程安全触发 JDeviceEventArgs 事件处理器（自动切换 UI 同步上下文）</summary>
    private void DispatchToUiThread(JDeviceEventArgs args, EventHandler<JDeviceEventArgs>? evt)
    {
        try
        {
            // With no subscribers, nothing is posted or invoked.
            if (evt == null) return;

            // Already on the captured context, handlers run inline before this returns; otherwise
            // Post queues them, and exceptions thrown there are not caught by this try.
            if (_UI_SYNC_CONTEXT != null && _UI_SYNC_CONTEXT != SynchronizationContext.Current)
                _UI_SYNC_CONTEXT.Post(_ => evt.Invoke(this, args), null);
            else
                evt.Invoke(this, args);
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "事件派发失败");
        }
    }

    #endregion 事件处理器

    #region DeviceInfo 事件处理

    /// <summary>处理服务层的设备信息更新 - 通知 UI 层</summary>
    private void OnDeviceInfoReceived(object? sender, EventArgs e) =>
        OnPropertyChanged(nameof(Devices));

    #endregion

    #region 辅助方法

    /// <summary>手动停止 ADB Server</summary>
    public void StopAdbServer()
    {
        // Asks the server to exit; any failure is ignored so that the process kill below still
        // runs.
        try { _ADBSERVER?.StopServer(); } catch { /* 忽略 ADB Server 停止异常 - 不影响退出流程 */ }

        try
        {
            // Matches by process name, so every running process named adb is terminated, including
            // ones not started by this class.
            var processes = Process.GetProcessesByName("adb");
            foreach (var proc in processes)
                proc.Kill();
        }
        catch { /* 忽略进程终止失败 - 不影响退出流程 */ }
    }

    #endregion

    #region Dispose 释放逻辑

    /// <summary>
    ///     释放所有资源 — 停止监视器、清理设备缓存、终止 ADB Server 进程
    ///     _DISPOSED 标志确保不重复执行。
    /// </summary>
    public void Dispose()
    {
        // Because the flag is set in finally, a cleanup that throws still marks the manager as
        // disposed.
        if (_DISPOSED) return;

        try
        {
            // 停止设备监视器（解除事件绑定）
            if (_MONITOR != null)
            {
                // Handlers are removed before the monitor is disposed, so the manager no longer
                // reacts to its events.
                _MONITOR.DeviceConnected -= OnDeviceConnected;
                _MONITOR.DeviceDisconnected -= OnDeviceDisconnected;
                _MONITOR.DeviceChanged -= OnDeviceChanged;
                _MONITOR.Dispose();
                _MONITOR = null;
            }

            // 安全清理所有设备的异步任务 — 防止单个设备清理失败影响其余设备
            foreach (var device in _DEVICES.Values)
                try
                {
                    // Tokens are cancelled and then disposed; the fetch tasks themselves are not
                    // awaited.
                    if (device.InfoFetchCancellation != null)
                    {
                        device.InfoFetchCancellation.Cancel();
                        device.InfoFetchCancellation.Dispose();
                    }
                }
                catch (Exception)
                {
                    // 忽略单个设备清理失败 — 继续清理后续设备
                }

            // 释放信号量资源
            try
            {
                _OPERATION_SEMAPHORE?.Dispose();
            }
            catch (Exception)
            {
                // 忽略信号量释放异常 — 继续后续清理
            }

            // 停止 ADB Server 进程
            StopAdbServer();

            // Cleared last and without raising DeviceRemoved, so listeners get no per-device
            // removal for these entries.
            _DEVICES.Clear();
        }
        finally
        {
            _DISPOSED = true;
            GC.SuppressFinalize(this);
        }
    }

    #endregion
}
