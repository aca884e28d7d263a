using Ninject;

namespace Ralbedor.Kernel
{
  /// <summary>
  /// Методы в данном классе позволяют регистрировать классы и способы их создания в
  /// Ninject, получать зарегистрированные ранее классы и интерфейсы.
  /// </summary>
  public static class DependencyFactory
  {
    /// <summary>
    /// Кэширует экземпляр Ninject. Не рекомендуется к использованию в приложениях
    /// разработанных с помощью ASP.NET MVC.
    /// </summary>
    /// <param name="kernel"></param>
    public static void Initialize(IKernel kernel)
    {
      // Replaces any kernel set earlier; this one static field is shared by every caller in the
      // process.
      _kernel = kernel;
    }

    private static IKernel _kernel;

    /// <summary>
    /// Возвращает указанный класс или реализацию интерфейса, которая была зарегистрирована
    /// ранее.
    /// </summary>
    /// <typeparam name="T">Класс или интерфейс</typeparam>
    /// <returns>Возвращает указанный класс или реализацию интерфейса, которая была зарегистрирована
    /// ранее.</returns>
    public static T Resolve<T>()
    {
      // Initialize must run before this. Until it does, _kernel is null and the call fails.
      return _kernel.Get<T>();
    }
  }
}
