using System;
using System.Threading;
using System.Collections.Generic;
using JalteTo.Intermec.Gui.Adapters;
using JalteTo.Intermec.Gui.Events;

namespace JalteTo.Intermec.Gui {
    /// <summary>
    /// Static entry point: Init must run on the thread that will own the event loops, because only
    /// that thread passes EnsureMainThread afterwards.
    /// </summary>
    public static class Application {
        /// <summary>
        /// Инициализация приложения
        /// </summary>
        public static void Init() {
            // The calling thread becomes the main thread; IsMainThread and EnsureMainThread
            // compare against this id.
            mS_threadId = Thread.CurrentThread.ManagedThreadId;

            PrinterInfo.Init();

            // Only PCPD and PM42 get an adapter; any other model throws, and no keyboard is
            // hooked.
            if ( PrinterInfo.PrinterModel == PrinterModels.PC_PD ) {
                mS_deviceAdapter = new PCPDDeviceAdapter();
            } else if ( PrinterInfo.PrinterModel == PrinterModels.PM42 ) {
                mS_deviceAdapter = new PM42DeviceAdapter();
            } else {
                throw new NotSupportedException( "Printer not supported" );
            }

            mS_keyboard = mS_deviceAdapter.Keyboard;
            // Key events arrive on the keyboard's own thread and are forwarded through PostEvent
            // to the innermost loop.
            mS_keyboard.OnKeyEvent += OnKeyEvent;
        }

        /// <summary>
        /// Возвращает true, если этот метод вызван из главного потока
        /// </summary>
        /// <returns>true, если это основной поток</returns>
        public static bool IsMainThread() { return mS_threadId == Thread.CurrentThread.ManagedThreadId; }

        /// <summary>
        /// Проверяет, что этот метод вызван из главного потока
        /// </summary>
        public static void EnsureMainThread() {
            if ( IsMainThread() == false ) {
                throw new InvalidOperationException( "Not in main thread!" );
            }
        }

        /// <summary>
        /// Создание объекта Canvas, который представляет собой поверхность рисования и рисует его на экран
        /// </summary>
        /// <returns>Созданная поверхность <see cref="Canvas"/> </returns>
        public static Canvas CreateCanvas() {
            return new Canvas( mS_deviceAdapter.CreateAndInitSurface(), mS_deviceAdapter.ScreenWidth, mS_deviceAdapter.ScreenHeight );
        }

        /// <summary>
        /// Отправляем события обработчику
        /// Запуск цикла обработки событий главного потока
        /// </summary>
        /// <param name="handler">Обработчик событий <see cref="IEventHandler"/></param>
        public static void ExecLoop( IEventHandler handler ) {
            // Loops nest: a handler may call ExecLoop again, and the new loop takes events until
            // it returns.
            var loop = new EventLoop();

            lock ( SyncObj ) {
                EventLoopsStack.Push( loop );
            }

            // Blocks until the loop ends; the lock is not held here, so other threads can still
            // post.
            loop.Run( handler );

            lock ( SyncObj ) {
                // Pops only if this loop is still on top, so a loop that returns out of order does
                // not remove another one.
                if ( EventLoopsStack.Count > 0 && ReferenceEquals( EventLoopsStack.Peek(), loop ) ) {
                    EventLoopsStack.Pop();
                }
            }

            loop.Dispose();

            // The device adapter is disposed once the outermost loop ends, so Init is needed again
            // before drawing.
            if ( EventLoopsStack.Count == 0 ) {
                mS_deviceAdapter.Dispose();
            }
        }

        /// <summary>
        /// Добавляем событие в очередь событий главного потока
        /// </summary>
        /// <param name="evt">Событие</param>
        public static void PostEvent( IEvent evt ) {
            EventLoop loop = null;

            // With no running loop the event is dropped without notice, including key presses made
            // before ExecLoop.
            lock ( SyncObj ) {
                if ( EventLoopsStack.Count > 0 ) {
                    loop = EventLoopsStack.Peek();
                }
            }

            // Queued outside the lock, so a loop that is popped right after Peek may still receive
            // the event.
            loop?.QueueMessage( evt );
        }

        private static void OnKeyEvent( KeyEvent evt ) { PostEvent( evt ); }

        private static readonly Stack<EventLoop> EventLoopsStack = new Stack<EventLoop>();
        private static readonly object SyncObj = new object();

        private static int mS_threadId;

        private static IKeyboard   mS_keyboard;
        private static IDeviceAdapter mS_deviceAdapter;
    }
}
