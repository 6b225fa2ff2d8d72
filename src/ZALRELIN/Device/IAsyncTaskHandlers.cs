using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device {
  /// <summary>
  /// Интерфейс очень важен при работе объектов, 
  /// которые работают в процессах через ComServer
  /// 
  /// Как работает механизм событий с объектлами в другом Apartment State
  /// 
  /// Есть два парадигмы :
  /// * [ComSourceInterfaces(typeof(IAsyncTaskHandlers))] атрибут в ком объекте -> COM
  /// * публичный интерфейс с делегатом (): + управляемый код прерывает изоляция при передачи время исполнении
  ///   офорцмление через event. 
  ///   При heavy нагрузках тяжеловат для с++
  /// </summary>
  [ComVisible(true)]
  [Guid("4163FA4A-9218-445f-BF52-D450E9CE8E3C")]
  public interface IAsyncTaskHandlers {

    /// <summary>
    /// Progress notificication handler
    /// </summary>
    void AsyncProgressChanged(object sender, IProgressChangedEventArgs e);

    /// <summary>
    /// Completetion notification handler
    /// </summary>
    void AsyncCompleted(object sender, IAsyncTaskCompletedEventArgs e);
    /// <summary>
    /// COM lays these members out in declaration order behind the fixed GUID. Adding or reordering
    /// members changes the contract that COM sources and sinks rely on.
    /// </summary>
    void StateChanged(object sender, EventArgs e);
    void Canceling(object sender, EventArgs e);
    void StepChanged(object sender, IAsyncTaskStepEventArgs e);
  }

}
