namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Дает разрешение на обновление счетчика паспорта на студии
    /// 
    /// остальные случаи не должны обновлять счетчик паспорта
    /// Нетательно это не наше дело
    /// </summary>
    public interface IPassportPermition
    {
        /// <summary>
        /// Lock and Unlock are called per start channel.
        /// </summary>
        void Lock(int startChannel);
        void Unlock(int startChannel);
    }
}
