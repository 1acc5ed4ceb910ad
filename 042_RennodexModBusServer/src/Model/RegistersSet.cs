using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Rennodex.ModBusServer.Helpers;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.ModBusServer.Model
{
    /// <summary>
    /// Набор ModBus регистров
    /// </summary>
    public class RegistersSet : ObservableCollection<ModBusParam>
    {
        /// <summary>
        /// Создать экземпляр класса <see cref="RegistersSet"/>
        /// </summary>
        public RegistersSet()
        {

        }

        /// <summary>
        /// Handlers are attached to added parameters and detached from removed ones, so a removed
        /// parameter no longer starts address checks. Overlaps are then checked again over the
        /// whole set.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var registerValue in e.NewItems.OfType<ModBusParam>())
                {
                    registerValue.PropertyChanged += ParamPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var registerValue in e.OldItems.OfType<ModBusParam>())
                {
                    registerValue.PropertyChanged -= ParamPropertyChanged;
                }
            }

            //Проверяем адреса всех параметров
            EnumerableHelper.ProcessAll(this, CheckAddress);

            //Штатная обработка события
            base.OnCollectionChanged(e);
        }

        private void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Address or Length can make ranges overlap.
            if ((e.PropertyName != "Address") && (e.PropertyName != "Length"))
                return;

            //Проверяем адреса всех параметров
            EnumerableHelper.ProcessAll(this, CheckAddress);

        }

        /// <summary>
        /// Places the new parameter right after the highest-address one: a last parameter at 10
        /// with length 4 puts the new one at 14. In an empty set the parameter keeps its own
        /// address.
        /// </summary>
        public void AddNew(ModBusParam param)
        {
            var last = this.OrderBy(p => p.Address).LastOrDefault();
            if (last != null)
            {
                // The sum is cast to ushort, so it wraps past 65535.
                param.Address = (ushort)(last.Address + last.Length);
            }

            Add(param);
        }

        /// <summary>
        /// Marks this parameter and every overlapping one as incorrect. A parameter with no overlap
        /// is marked correct, which can clear a flag set while a neighbour was checked.
        /// </summary>
        private void CheckAddress(ModBusParam param)
        {
            var current = param;
            if (current == null) return;

            var colliding = this.Where(p => p != current && AddressHelper.IsCrossing(p, current)).ToArray();
            if (colliding.Length == 0)
            {
                current.IsAddressCorrect = true;
                return;
            }

            current.IsAddressCorrect = false;
            colliding.ProcessAll(p => p.IsAddressCorrect = false);
        }

        /// <summary>
        /// Чтение регистров в диапазоне адресов [address; address+quantity]
        /// </summary>
        /// <param name="address">Начальный адрес</param>
        /// <param name="quantity">Количество регистров</param>
        /// <param name="stream">Поток для чтения</param>
        public byte Read(ushort address, ushort quantity, System.IO.Stream stream)
        {
            //Сначала обнулим поле
            Fill(address, quantity, stream);

            //Получим регистры на запрашиваемом диапазоне
            var registers = this.Where(p => AddressHelper.IsInRange(p, address, quantity)).ToArray();

            // Each parameter writes at its own address inside the stream, which is indexed by
            // register address.
            var wrapper = new ReadWrapper(stream);

            //Каждый регистр просим заполнить данными
            registers.ProcessAll(r =>
            {
                //Указываем адрес обертке
                wrapper.Address = r.Address;
                r.Serialize(wrapper);
            });
            return (byte)ErrorCode.NoneError;
        }

        /// <summary>
        /// Заполняет указанные байты потока одинаковыми данными
        /// </summary>
        /// <param name="address">Регистр с которого начинать заполнение</param>
        /// <param name="quantity">Сколько регистров заполнять</param>
        /// <param name="stream">Поток для записи</param>
        /// <param name="data">Данные для записи</param>
        private static void Fill(ushort address, ushort quantity, System.IO.Stream stream, byte data = 0)
        {
            //Каждый регистр занимает два байта
            stream.Position = address * 2;

            for (int i = 0; i < ((quantity) * 2); i++)
            {
                stream.WriteByte(data);
            }
        }

        /// <summary>
        /// Запись регистров в диапазоне адресов [address; address+quantity]
        /// </summary>
        /// <param name="address">Начальный адрес</param>
        /// <param name="quantity">Количество регистров</param>
        /// <param name="stream">Стрим для записи</param>
        /// <returns>Код ошибки</returns>
        public byte Write(ushort address, ushort quantity, System.IO.Stream stream)
        {
            //Получим регистры на запрашиваемом диапазоне
            var registers = this.Where(p => AddressHelper.IsInRange(p, address, quantity)).ToArray();

            var wrapper = new WriteWrapper(stream);

            //Запоминаем ошибку записи
            byte lastError = 0;

            //Каждый регистр просим заполнить данными
            registers.ProcessAll(r =>
            {
                //Указываем адрес обертке
                wrapper.Address = r.Address;
                var error = r.Serialize(wrapper);
                if (lastError == 0) lastError = error;
            });

            //Возвраащаем код ошибки
            return lastError;
        }

        protected override void InsertItem(int index, ModBusParam item)
        {
            base.InsertItem(index, item);
        }

        public void Sort(Func<ModBusParam, object> order)
        {
            // Sorts by removing each item and adding it back in order, so the collection changes
            // once per item.
            Reorder(this.OrderBy(order).ToArray());
        }

        public void Move(ModBusParam param, int index)
        {
            var list = this.ToList();
            var oldIndex = list.IndexOf(param);
            // Bad indexes, or a parameter not in the set, leave the order unchanged.
            if (oldIndex < 0 || index < 0 || index >= list.Count || oldIndex == index) return;
            list.RemoveAt(oldIndex);
            list.Insert(index, param);

            Reorder(list.ToArray());
        }

        private void Reorder(ModBusParam[] source)
        {
            // Every item is removed before any is added back, so the final order is the order of
            // source.
            source.ProcessAll(r => Remove(r));
            source.ProcessAll(Add);
        }
    }
}
