namespace Dratalix.Ner.Properties
{
    /// <summary>
    /// Ресурсы GUI-помощников SDK (в стиле сгенерированного класса)
    /// </summary>
    internal class Resources
    {
        static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("Dratalix.Ner.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Картинка для объекта неизвестного типа
        /// </summary>
        internal static System.Drawing.Bitmap unknown
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("unknown"); }
        }
    }
}
