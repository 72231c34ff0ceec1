/*
 * Drives the wait-for-payment screen: it counts elapsed seconds, polls the payment status through
 * caller-supplied callbacks, reacts to socket disconnects, and exposes cancel, complete and manual
 * status-check commands. Status checks and callbacks run on thread-pool tasks, and every change to
 * bound properties is marshalled to the window's dispatcher, taken from the host screen. Each
 * outcome that ends the operation shows a status message, waits briefly, closes the host window
 * and disposes the shared subscription set, which stops both timers and the socket listener. A
 * Paid result from either the poll or the manual check goes through CompleteCommand, so completion
 * runs through one path.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using Clients.NewPay.WebSocket;
using Plugin.App.Enums;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Wpf.ViewModels.Configs
{
    /// <summary>
    /// Модель представления QR кода
    /// </summary>
    public class YandexPayWaitViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        /// <summary>
        /// Owns every subscription made in the constructor; disposing it stops the elapsed timer,
        /// the status polling and the socket listener, and it happens in each window-closing path.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        /// <summary>
        /// Status callback used by the periodic poll; it runs on a background task and may block.
        /// </summary>
        private readonly Func<PayStatus> _isComplete;
        /// <summary>
        /// Status callback used only by the manual check in ForceCheck.
        /// </summary>
        private readonly Func<PayStatus> _isForceComplete;
        /// <summary>
        /// Runs after the cancel message is shown; its exceptions are logged and do not stop the
        /// window from closing.
        /// </summary>
        private readonly Action _onCancel;
        /// <summary>
        /// Runs after the success message, with the same logging and closing behaviour as the
        /// cancel callback.
        /// </summary>
        private readonly Action _onComplete;

        /// <summary>
        /// Флаг - сбой в работе сокет-соединения
        /// </summary>
        private bool _isFailedWebSocket;

        public YandexPayWaitViewModel(ILogger logger, IScreen screen,
            string title,
            string description,
            string cancelButtonText,
            Func<PayStatus> isComplete,
            Func<PayStatus> isForceComplete,
            Action onCancel,
            Action onComplete)
        {
            _logger = logger;
            _isComplete = isComplete;
            _isForceComplete = isForceComplete;
            _onCancel = onCancel;
            _onComplete = onComplete;

            Title = title;
            Description = description;
            CancelButtonText = cancelButtonText;

            HostScreen = screen;

            // Each command wraps a method that starts its work as soon as it is called and returns
            // an observable, so executing a command triggers the whole message, callback and close
            // sequence.
            CancelCommand = ReactiveCommand.CreateFromObservable(this.Cancel);
            CompleteCommand = ReactiveCommand.CreateFromObservable(this.Complete);
            ForceCheckCommand = ReactiveCommand.CreateFromObservable(this.ForceCheck);
            StatusMessage = "Ожидание оплаты";

            _disposables = new CompositeDisposable
            {
                CancelCommand.ThrownExceptions.Subscribe(ex =>
                {
                    // Errors surfaced by the commands are logged here instead of reaching the UI.
                    _logger.Error(ex, ex.Message);
                }),
                CompleteCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                RxWebSocketEvent.IsDisconnectedEvent.Subscribe(evt =>
                {
                    // Remembered so the next poll reports NoConnection without calling the status
                    // callback; a false event clears it and lets polling go back to real checks.
                    _isFailedWebSocket = evt;
                    if (evt)
                    {
                        // Shown at once on disconnect rather than waiting for the next poll tick.
                        ShowNoConnectionMessage();
                    }
                }),
                Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1), RxApp.MainThreadScheduler)
                    .Subscribe(_ => { Timer += TimeSpan.FromSeconds(1); }),
                Observable.Timer(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(5), RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        // The poll timer first fires 10 s after construction and then every 5 s
                        // (10, 15, 20 s and so on). Each tick hands the possibly blocking callback
                        // to a pool task so the UI scheduler is not held, and ticks do not wait
                        // for an earlier check to finish.
                        Task.Run(() =>
                        {
                            try
                            {
                                // A known socket failure short-circuits the check without calling
                                // the callback.
                                var status = _isFailedWebSocket ? PayStatus.NoConnection : _isComplete();
                                // Any status value other than the four handled below leaves the
                                // screen unchanged.
                                if (status == PayStatus.NoConnection)
                                {
                                    Dispatcher.Invoke(() => { ShowNoConnectionMessage(); });
                                }
                                else if (status == PayStatus.Cancelled)
                                {
                                    Dispatcher.Invoke(() => { ShowCancelPaymentMessage(); });
                                    // Gives the cancel message, which is itself set
                                    // asynchronously, time to appear before the window closes.
                                    Thread.Sleep(500);

                                    Dispatcher.Invoke(() =>
                                    {
                                        // Disposal sits in finally so the timers and listener stop
                                        // even if closing the window throws.
                                        try
                                        {
                                            ((AppRouterScreen) HostScreen).View.Close();
                                        }
                                        finally
                                        {
                                            _logger.Information(
                                                "The payment window was closed because the status of a canceled payment was received via sockets");

                                            this._disposables.Dispose();
                                        }
                                    });
                                }
                                else if (status == PayStatus.Paid)
                                {
                                    // Not awaited; the completion sequence runs on its own while
                                    // this tick's task ends.
                                    CompleteCommand.Execute().RunAsync(CancellationToken.None);
                                }
                                else if (status == PayStatus.NotPaid)
                                {
                                    // Resets any earlier warning or error text back to the neutral
                                    // waiting state.
                                    Dispatcher.Invoke(() => { ShowWaitingPaymentMessage(); });
                                }
                            }
                            catch (Exception e)
                            {
                                // Exceptions from the callback or the dispatcher are logged here;
                                // otherwise they would stay inside an unobserved task.
                                _logger.Error(e, e.Message);
                            }
                        });
                    }),
            };
        }

        /// <summary>
        /// Stamped by ForceCheck when a manual check starts; CanForceCheck compares against it.
        /// </summary>
        [Reactive] public DateTime LastForce { get; set; }

        /// <summary>
        /// Заголовок операции
        /// </summary>
        [Reactive]
        public string Title { get; set; }

        /// <summary>
        /// Описание операции
        /// </summary>
        [Reactive]
        public string Description { get; set; }

        /// <summary>
        /// Текст для кнопки отмены
        /// </summary>
        [Reactive]
        public string CancelButtonText { get; set; }

        /// <summary>
        /// Elapsed time shown on screen. The first tick fires at once, so it reads 1 s right after
        /// construction and N s after N ticks, one per second on the UI scheduler, until the
        /// subscriptions are disposed.
        /// </summary>
        [Reactive] public TimeSpan Timer { get; set; }


        [Reactive]
        public string StatusMessage { get; set; }

        [Reactive]
        public StatusPanelState StatusState { get; set; }

        [Reactive]
        public DrawingImage QrCodeSource { get; set; }

        /// <summary>
        /// Casts to AppRouterScreen, so with a host screen of any other type every use of the
        /// dispatcher throws InvalidCastException.
        /// </summary>
        public Dispatcher Dispatcher => ((AppRouterScreen) HostScreen).View.Dispatcher;

        /// <summary>
        /// Роутинг страницы
        /// </summary>
        public string UrlPathSegment => "YandexPayWaitViewModel";

        /// <summary>
        /// Главный экран
        /// </summary>
        public IScreen HostScreen { get; }

        /// <summary>
        /// Команда отмены операции
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// Команда принудительной проверки статуса
        /// </summary>
        public ReactiveCommand<Unit, Unit> ForceCheckCommand { get; }

        /// <summary>
        /// Команда завершения операции
        /// </summary>
        public ReactiveCommand<Unit, Unit> CompleteCommand { get; }

        /// <summary>
        /// Отмена операции
        /// </summary>
        public IObservable<Unit> Cancel()
        {
            // The outer task completes right after scheduling the inner one, so the command
            // finishes before the cancel callback runs, and errors from that callback never reach
            // ThrownExceptions.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // The message update is itself asynchronous; the 300 ms pause gives it time to
                // show before the callback runs and the window closes.
                Dispatcher.Invoke(() => { ShowCancelPaymentMessage(); });
                Thread.Sleep(300);
                Task.Run(() =>
                {
                    try
                    {
                        //Теперь окно закрывает отменяет оплату тут
                        _onCancel();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                    }

                    // Closing happens even when the callback failed, since its exception was
                    // caught above.
                    Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            ((AppRouterScreen) HostScreen).View.Close();
                        }
                        finally
                        {
                            _logger.Information("The payment window was closed because the method {MethodName} was applied", nameof(Cancel));
                            this._disposables.Dispose();
                        }
                    });
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Заверешение операции
        /// </summary>
        public IObservable<Unit> Complete()
        {
            // Same sequence as Cancel but with a 250 ms pause: success message, completion
            // callback on another task, then close and dispose.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() => { ShowSuccessPaymentMessage(); });
                Thread.Sleep(250);
                Task.Run(() =>
                {
                    try
                    {
                        _onComplete();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, e.Message);
                    }

                    Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            ((AppRouterScreen) HostScreen).View.Close();
                        }
                        finally
                        {
                            _logger.Information("The payment window was closed because the {MethodName} method was applied", nameof(Complete));
                            this._disposables.Dispose();
                        }
                    });
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Принудительая проверка статуса операции
        /// </summary>
        public IObservable<Unit> ForceCheck()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    // Stamped on the UI thread before the callback runs, so the 10 s throttle
                    // counts from the start of the check, not its end.
                    Dispatcher.Invoke(() => { LastForce = DateTime.Now; });

                    // Unlike the poll, this ignores the socket failure flag and always asks the
                    // callback.
                    var payStatus = _isForceComplete();

                    if (payStatus == PayStatus.NotPaid)
                    {
                        // A manual check that finds no payment shows a warning, whereas the poll
                        // shows the neutral waiting text.
                        Dispatcher.Invoke(() => { ShowForceFailMessage(); });
                    }
                    else if (payStatus == PayStatus.Paid)
                    {
                        CompleteCommand.Execute().RunAsync(CancellationToken.None);
                    }
                    else if (payStatus == PayStatus.Cancelled)
                    {
                        Dispatcher.Invoke(() => { ShowCancelPaymentMessage(); });
                        // Same cancel-and-close sequence as the poll path, with the same 500 ms
                        // pause for the message.
                        Thread.Sleep(500);

                        Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                ((AppRouterScreen) HostScreen).View.Close();
                            }
                            finally
                            {
                                _logger.Information(
                                    "The payment window was closed because when applying {MethodName} the status of a canceled payment was received",
                                    nameof(ForceCheck));
                                this._disposables.Dispose();
                            }
                        });
                    }
                    else if (payStatus == PayStatus.NoConnection)
                    {
                        Dispatcher.Invoke(() => { ShowNoConnectionMessage(); });
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, e.Message);
                }
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Показать надпись, что оплата небыла произведена
        /// </summary>
        private IObservable<Unit> ShowForceFailMessage()
        {
            // Each Show method starts its work as soon as it is called, because
            // Observable.StartAsync runs the task without waiting for a subscriber; callers ignore
            // the returned observable.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusMessage = "Оплата еще не произведена";
                    StatusState = StatusPanelState.Warning;
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Показать надпись, что отсутствует соединение с интернетом
        /// </summary>
        private IObservable<Unit> ShowNoConnectionMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusMessage =
                        "Плохое соединение с интернетом.\nНажмите “Проверить статус оплаты” или отмените операцию";
                    // The error state marks the connection problem; polling keeps running, so a
                    // later NotPaid result replaces this text once the socket flag clears.
                    StatusState = StatusPanelState.Error;
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Показать сообщении, что ожидается оплата
        /// </summary>
        private IObservable<Unit> ShowWaitingPaymentMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusMessage = "Ожидание оплаты";
                    StatusState = StatusPanelState.None;
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Показать сообщении, что платеж успешно отменен
        /// </summary>
        private IObservable<Unit> ShowCancelPaymentMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusState = StatusPanelState.Error;
                    StatusMessage = "Операция отменена";
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Показать сообщении, что платеж успешно совершен
        /// </summary>
        private IObservable<Unit> ShowSuccessPaymentMessage()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    StatusMessage = "Операция успешно оплачена";
                    StatusState = StatusPanelState.Success;
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Проверка доступности кнопки "Проверить статус оплаты"
        /// </summary>
        public bool CanForceCheck(DateTime lastForce)
        {
            // With LastForce at T, this returns false until T + 10 s and true from then on; the
            // default DateTime.MinValue of a screen with no manual check yet gives true at once.
            return lastForce.AddSeconds(10) <= DateTime.Now;
        }
    }
}
