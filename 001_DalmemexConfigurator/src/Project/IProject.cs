using System;
using Dalmemex.Configurator.Devices.Common;
using Dalmemex.Configurator.Common;
using System.Threading.Tasks;

namespace Dalmemex.Configurator.Project
{
    /// <summary>
    /// Project contract; implementations are disposable and must be released by the owner.
    /// </summary>
    public interface IProject : IDisposable
    {
        /// <summary>
        /// Глобальный идентификатор проекта
        /// </summary>
        String GUID { get; }

        /// <summary>
        /// Название проекта
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// Устройство, для которого создается проект
        /// </summary>
        IProjectableDevice Device { get; }

        /// <summary>
        /// Компания-разработчик
        /// </summary>
        String Company { get; set; }

        /// <summary>
        /// Разработчик проекта
        /// </summary>
        String Author { get; set; }

        /// <summary>
        /// Время создания проекта
        /// </summary>
        DateTime CreatedDate { get; }

        /// <summary>
        /// Время последнего изменения проекта
        /// </summary>
        DateTime ChangeDate { get; }

        /// <summary>
        /// Комментарий разработчика
        /// </summary>
        String Comment { get; set; }

        /// <summary>
        /// Путь к файлу проекта
        /// </summary>
        String ProjectFilePath { get; }

        /// <summary>
        /// Путь к директории проекта
        /// </summary>
        String ProjectDirectory { get; set; }

        /// <summary>
        /// Сохранить проект
        /// </summary>
        void Save();

        /// <summary>
        /// Загрузить проект
        /// </summary>
        void Load();

        /// <summary>
        /// Returns a success flag rather than throwing, so callers must check the result.
        /// </summary>
        bool LoadFromPlc(IConnection connection);

        /// <summary>
        /// Runs asynchronously over the given connection; the task result carries the success flag.
        /// </summary>
        Task<Boolean> Debug(IConnection connection);
        /// <summary>
        /// Takes a connection separately from Debug, so callers choose which connection ends the
        /// session.
        /// </summary>
        Task<Boolean> StopDebug(IConnection connection);
    }
}
