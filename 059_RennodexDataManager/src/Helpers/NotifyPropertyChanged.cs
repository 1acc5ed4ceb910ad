using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rennodex.DataManager.Helpers;

/// <summary>
/// Base for change notification that supports suppressing events during batch initialization.
/// </summary>
[Serializable]
public abstract class NotifyPropertyChanged : INotifyPropertyChanged, ISupportInitialize
{
    #region INotifyPropertyChanged Members

    [NonSerialized] private bool _isInitInProgress;
    [NonSerialized] private object _initOldValue;

    /// <summary>
    ///     Вызывается при изменении свойства
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    ///     Свойство отвечает за то, чтобы событие <see cref="PropertyChanged" /> больше не возбуждалось,
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public bool BlockPropertyChanged { get; set; }

    /// <summary>
    ///     Метод принудительно вызывает подписчиков события <see cref="PropertyChanged" />
    /// </summary>
    /// <param name="properties">Список имен свойств класса</param>
    protected void RaisePropertyChanged(params string[] properties)
    {
        // Skipped while initialization is in progress; BlockPropertyChanged is not consulted here.
        if (!_isInitInProgress) PropertyChanged.Raise(this, properties); // принудительно
    }

    /// <summary>
    ///     Метод присваеивает значение полю и вызывает событие на изменение
    /// </summary>
    /// <typeparam name="T">Тип значения</typeparam>
    /// <param name="value">Ссылка на поле</param>
    /// <param name="newValue">Значение</param>
    /// <param name="property">Имя свойства</param>
    /// <param name="properties">Массив имен свойств</param>
    /// <returns>Истину, если значения разные</returns>
    protected bool SetProperty<T>(ref T value, T newValue, string property = null, params string[] properties)
    {
        // Equal values write nothing and raise nothing, so false means the field is unchanged.
        if (Equals(value, newValue))
            return false;

        var oldValue = value;
        value = newValue;
        // The field is still updated when events are suppressed; only the notification is skipped.
        if (!_isInitInProgress && !BlockPropertyChanged)
        {
            PropertyChanged.RaiseEx(this, oldValue, newValue,
                property); // последним, чтобы события возникали после внутренних событий

            // The extra names are raised after the main property, without old and new values.
            if (properties != null && properties.Length > 0) // дальше уже принудительно
                RaisePropertyChanged(properties);
        }

        return true;
    }

    #endregion

    #region Инициализация иерархии

    /// <summary>
    ///     Начало групповой инициализация
    /// </summary>
    /// <param name="oldValue">Недоступная для присвоения нового значения</param>
    public void BeginInit(object oldValue = null)
    {
        _isInitInProgress = true;
        _initOldValue = oldValue;
    }

    /// <summary>
    ///     Окончание групповой инициализации
    /// </summary>
    /// <param name="newValue">Новое значение параметра</param>
    public void EndInit(object newValue = null)
    {
        _isInitInProgress = false;

        PropertyChanged.RaiseEx(this, _initOldValue, newValue, null);
    }

    void ISupportInitialize.BeginInit()
    {
        BeginInit();
    }

    void ISupportInitialize.EndInit()
    {
        EndInit();
    }

    #endregion
}
