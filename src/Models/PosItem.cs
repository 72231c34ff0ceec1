using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Plugin.App.Models
{
    /// <summary>
    /// Информация об экземпляре PosKey.
    /// </summary>
    public class PosItem : ReactiveObject
    {
        /// <summary>
        /// Наименование.
        /// </summary>
        [Reactive]
        public string Name { get; set; }

        /// <summary>
        /// Уникальное значение PosKey.
        /// </summary>
        [Reactive]
        public string Key { get; set; }

        /// <summary>
        /// Отмечен ли эта информация об 
        /// экземпляре PosKey.
        /// </summary>
        [Reactive]
        public bool Selected { get; set; }
    }
}
