namespace ITS
{
    /// <summary>
    /// Фабрика оъектов логики
    /// </summary>
    public class LogicFactory
    {
        /// <summary>
        /// Глобальная копия фабрики в приложении
        /// </summary>
        public static LogicFactory GlobalInstance = new LogicFactory();

        /// <summary>
        /// Создать движок
        /// </summary>
        public virtual Engine CreateEngine()
        {
            // Virtual so a subclass assigned to GlobalInstance can supply a different engine;
            // every Create call here returns a new object, so callers that need one shared engine
            // must keep the instance themselves.
            return new Engine();
        }

        /// <summary>
        /// Создать локальный репозиторий
        /// </summary>
        public virtual Repository.LocalRepository CreateRepository()
        {
            // Each call builds a separate LocalRepository, so two callers do not share state
            // through this factory unless a subclass caches the repository.
            return new Repository.LocalRepository();
        }

        /// <summary>
        /// Создать объект службы персонала
        /// </summary>
        public virtual StaffService CreateStaffService()
        {
            return new StaffService();
        }

        /// <summary>
        /// Создать объект службы словаря
        /// </summary>
        public virtual TermService CreateTermService()
        {
            return new TermService();
        }

        /// <summary>
        /// Создать объект службы обращений
        /// </summary>
        public virtual CallService CreateCallService()
        {
            return new CallService();
        }

        /// <summary>
        /// Создать объект службы загрузки
        /// </summary>
        public virtual LoadService CreateLoadService()
        {
            return new LoadService();
        }

		/// <summary>
		/// Создать объект службы загрузки индекса
		/// </summary>
		public virtual UploadIndexService CreateUploadIndexService()
		{
			// Kept distinct from CreateLoadService: the index upload service is a separate type
			// and is overridden separately.
			return new UploadIndexService();
		}

        /// <summary>
        /// Создать объект службы обращений
        /// </summary>
        public virtual CommService CreateCommService()
        {
            // Despite the summary wording, this returns a CommService, not a CallService; override
            // this method to replace messaging.
            return new CommService();
        }

        /// <summary>
        /// Создать объект службы поиска экспертов
        /// </summary>
        public virtual SearchExpertsService CreateSearchExpertsService()
        {
            return new SearchExpertsService();
        }
    }
}
