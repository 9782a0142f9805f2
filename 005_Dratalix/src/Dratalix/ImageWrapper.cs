using System;

namespace Dratalix
{
    /// <summary>
    /// Картинка (для показа сущностей в интерфейсе)
    /// </summary>
    public class ImageWrapper
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Содержимое (PNG)
        /// </summary>
        public byte[] Content { get; set; }
        /// <summary>
        /// Объект картинки, созданный интерфейсом по содержимому
        /// </summary>
        public object Image { get; set; }

        public override string ToString()
        {
            return this.Id;
        }
    }
}
