namespace Ralbedor.Kernel.Resources {
  /// <summary>
  ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
  /// </summary>
  // Этот класс создан автоматически классом StronglyTypedResourceBuilder
  // с помощью такого средства, как ResGen или Visual Studio.
  // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
  // с параметром /str или перестройте свой проект VS.
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  internal class Exceptions {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Exceptions() {
    }
    
    /// <summary>
    ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
      get {
        if (object.ReferenceEquals(resourceMan, null)) {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ralbedor.Kernel.Resources.Exceptions", typeof(Exceptions).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }
    
    /// <summary>
    ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
    ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
      get {
        return resourceCulture;
      }
      set {
        resourceCulture = value;
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Монитор с идентификатором {0} не регистрировался вообще, {
    ///		keyCode - MONITOR_NOT_REGISTERED
    ///}.
    /// </summary>
    internal static string MONITOR_NOT_REGISTERED {
      get {
        return ResourceManager.GetString("MONITOR_NOT_REGISTERED", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Невозможно подозвать талон так как нет не одного окона отркрытого для обслуживания в текущем месте {
    ///		keyCode - NO_OPEN_WINDOWS
    ///}.
    /// </summary>
    internal static string NO_OPEN_WINDOWS {
      get {
        return ResourceManager.GetString("NO_OPEN_WINDOWS", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Место с идентификатором {0} не обнаружено. Ошибка на сервере. {
    ///		keyCode - PLACE_NOT_FOUND
    ///}.
    /// </summary>
    internal static string PLACE_NOT_FOUND {
      get {
        return ResourceManager.GetString("PLACE_NOT_FOUND", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Участок с идентификатором {0} не обнаружен. Ошибка на сервере. {
    ///		keyCode -SECTOR_NOT_FOUND
    ///}.
    /// </summary>
    internal static string SECTOR_NOT_FOUND {
      get {
        return ResourceManager.GetString("SECTOR_NOT_FOUND", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Услуга не может быть зарегистрирована в системе так как не содержит начальной очереди. {
    ///		keyCode - SERVICE_HAS_NOT_FIRST_STAGE
    ///}.
    /// </summary>
    internal static string SERVICE_HAS_NOT_FIRST_STAGE {
      get {
        return ResourceManager.GetString("SERVICE_HAS_NOT_FIRST_STAGE", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Услуга с кодом {0} не зарегистрирована в системе {
    ///		keyCode - SERVICE_NOT_FOUND
    ///}.
    /// </summary>
    internal static string SERVICE_NOT_FOUND {
      get {
        return ResourceManager.GetString("SERVICE_NOT_FOUND", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Услуга ({0}) на очередной очереди имеющей идентификатор {1} нет ни одного окна с таймаутом больше 0-ля в текущем месте. {
    ///		keyCode - SERVICE_STAGE_HAS_NOT_SECTOR
    ///}.
    /// </summary>
    internal static string SERVICE_STAGE_HAS_NOT_SECTOR {
      get {
        return ResourceManager.GetString("SERVICE_STAGE_HAS_NOT_SECTOR", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Очередная очередь выполняемой услуги не найдена {
    ///		keyCode - SERVICE_STAGE_NOT_FOUND
    ///}.
    /// </summary>
    internal static string SERVICE_STAGE_NOT_FOUND {
      get {
        return ResourceManager.GetString("SERVICE_STAGE_NOT_FOUND", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Талон с кодом {0} не обнаружен в системе {
    ///		keyCode - TICKET_NOT_FOUND
    ///}.
    /// </summary>
    internal static string TICKET_NOT_FOUND {
      get {
        return ResourceManager.GetString("TICKET_NOT_FOUND", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Окно с идентификатором {0} не было зарегистрировано в системе {
    ///		keyCode - WINDOW_NOT_FOUND
    ///}.
    /// </summary>
    internal static string WINDOW_NOT_REGISTERED {
      get {
        return ResourceManager.GetString("WINDOW_NOT_REGISTERED", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Действия с идентификатором {0} не было найдено. {
    ///		keyCode - WINDOW_SUBACTION_NOT_FOUND
    ///}.
    /// </summary>
    internal static string WINDOW_SUBACTION_NOT_FOUND {
      get {
        return ResourceManager.GetString("WINDOW_SUBACTION_NOT_FOUND", resourceCulture);
      }
    }
    
    /// <summary>
    ///   Ищет локализованную строку, похожую на Действие окна {0} не определенно {
    ///		keyCode - WINDOW_UNKNOW_ACTION
    ///}.
    /// </summary>
    internal static string WINDOW_UNKNOW_ACTION {
      get {
        return ResourceManager.GetString("WINDOW_UNKNOW_ACTION", resourceCulture);
      }
    }
  }
}
