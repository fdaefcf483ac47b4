/*
 * Loads tag lists from an ISaGRAF project folder by reading its appli.tst file, parsing its
 * boolean, analog, timer and symbol sections into an ISaGRAFProject, and copying the variables
 * into an observable collection that is shown through a collection view. BrowsePath and
 * ApplyChanges both go through ParseISaGRAFProject. On success it stores the folder and an MD5
 * hash of appli.tst, aims a FileSystemWatcher at that file and publishes
 * OnPlcAppTagListUpdatedMessage with the collection. A watcher event, or a checked parse that
 * finds a different hash, sets WaitingMessage, MsgType and IsChanged to prompt the user, and
 * ApplyChanges then reparses without the hash check. The parser keeps its current section and
 * count in fields, so that state carries from line to line and from one parse to the next.
 */
namespace Dalmemex.Configurator.Devices.Common.PlcApplication
{
    using Caliburn.Micro;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.ComponentModel;
    using System.Windows.Data;
    using System.Windows.Forms;
    using System.Collections.ObjectModel;
    using Dalmemex.Configurator.Common;

#pragma warning disable CS1591
    /// <summary>
    /// Модель представления ТПП
    /// </summary>
    internal sealed class PlcApplicationViewModel : CfgViewModelBase
    {
        #region Параметры

        /// <summary>
        /// Путь к проекту ISaGRAF
        /// </summary>
        private string isagrafProjectPath = string.Empty;
        /// <summary>
        /// Assigned by BrowsePath before parsing, and again by ParseISaGRAFProject on success;
        /// ApplyChanges reparses whatever folder this holds.
        /// </summary>
        public string ISaGRAFProjectPath
        {
            get
            {
                return this.isagrafProjectPath;
            }

            set
            {
                this.Set(ref this.isagrafProjectPath, value);
            }
        }

        /// <summary>
        /// Хеш файла проекта ISaGRAF
        /// </summary>
        private string isagrafProjectHash = "";
        /// <summary>
        /// Stays empty until the first successful parse. A checked parse compares against it only
        /// when it is not blank, so the first load is never rejected by the hash check.
        /// </summary>
        public string ISaGRAFProjectHash
        {
            get
            {
                return this.isagrafProjectHash;
            }

            set
            {
                this.Set(ref this.isagrafProjectHash, value);
            }
        }

        /// <summary>
        /// Имя ТПП
        /// </summary>
        private string appliName = "ISaGRAF Project Name";
        /// <summary>
        /// Holds a placeholder until a successful parse, which replaces it with the #NAME value, or
        /// with null when the file has no such line.
        /// </summary>
        public string AppliName
        {
            get
            {
                return this.appliName;
            }

            set
            {
                this.Set(ref this.appliName, value);
            }
        }

        /// <summary>
        /// Хеш текущей ТПП
        /// </summary>
        private string appliCRC = "AppliCRC";
        public string AppliCRC
        {
            get
            {
                return this.appliCRC;
            }

            set
            {
                this.Set(ref this.appliCRC, value);
            }
        }

        /// <summary>
        /// Дата текущей ТПП
        /// </summary>
        private string appliDate = "01.01.1970";
        /// <summary>
        /// Replaced on each successful parse by the #DATE value, or by null when the file has no
        /// such line.
        /// </summary>
        public string AppliDate
        {
            get
            {
                return this.appliDate;
            }

            set
            {
                this.Set(ref this.appliDate, value);
            }
        }

        #region Теги и очереди
        /// <summary>
        /// Коллекция тегов
        /// </summary>
        public ObservableCollection<IsaVariable> IsaTagCollection { get; private set; } = new ObservableCollection<IsaVariable>();
        #endregion

        #endregion

        #region Прочее

        /// <summary>
        /// Сообщение для пользователя на странице
        /// </summary>
        private string waitingMessage = "";
        /// <summary>
        /// Empty means no message; successful syncs through BrowsePath or ApplyChanges reset it to
        /// empty.
        /// </summary>
        public string WaitingMessage
        {
            get
            {
                return this.waitingMessage;
            }

            set
            {
                this.Set(ref this.waitingMessage, value);
            }
        }

        /// <summary>
        /// Отражать ли иконку предупреждения
        /// </summary>
        private bool isChanged;
        /// <summary>
        /// Set to true both for change prompts (MsgType 0) and for a missing appli.tst (MsgType 1);
        /// ApplyChanges does nothing while it is false.
        /// </summary>
        public bool IsChanged
        {
            get { return this.isChanged; }

            private set
            {
                this.Set(ref this.isChanged, value);
            }
        }

        /// <summary>
        /// Тип иконки предупреждения (0 - предупреждение, 1 - дефект)
        /// </summary>
        private int msgType;
        /// <summary>
        /// ParseISaGRAFProject sets 1 only when appli.tst is missing; Watcher_Changed and a failed
        /// hash check set 0.
        /// </summary>
        public int MsgType
        {
            get { return this.msgType; }

            private set
            {
                this.Set(ref this.msgType, value);
            }
        }

        /// <summary>
        /// Следит за проектом
        /// </summary>
        private FileSystemWatcher watcher;

        /// <summary>
        /// Текущая секция при разборе файла tst
        /// </summary>
        private int sectionId;

        /// <summary>
        /// Количество переменных в текущей секции
        /// </summary>
        private int varCnt;
        #endregion

        #region Фильтрация тегов
        /// <summary>
        /// ICollectionView для коллекции тегов
        /// </summary>
        public ICollectionView IsaTagSource
        {
            // The view wraps IsaTagCollection itself, so clearing and refilling that collection
            // shows through this same view without rebinding.
            get
            {
                return this.isaTagCollectionViewSource.View;
            }
        }

        /// <summary>
        /// Источник данных для коллекции
        /// </summary>
        private CollectionViewSource isaTagCollectionViewSource;
        #endregion

        /// <summary>
        /// Конструктор класса <see cref="PlcApplicationViewModel"/>.
        /// </summary>
        public PlcApplicationViewModel()
        {
            // Задаем название модели
            this.Name = "ТПП";

            // Настраиваем слежение
            this.watcher = new FileSystemWatcher();
            // The watcher has no path here and raises nothing until ParseISaGRAFProject sets Path
            // and Filter and enables it.
            this.watcher.Changed += this.Watcher_Changed;

            // The source is this exact collection instance; the setter is private and parsing only
            // clears and adds, so the view stays attached.
            this.isaTagCollectionViewSource = new CollectionViewSource { Source = this.IsaTagCollection };
        }

        /// <summary>
        /// Обрабатывает событие "Проект ИСаГРАФ изменился"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Turning events off first means later saves of appli.tst raise nothing until the next
            // successful parse rearms the watcher.
            try
            {
                // Останавливаем слежение, иначе изменения попросят синхронизировать
                // несколько раз
                this.watcher.EnableRaisingEvents = false;

                // Уведомляем пользователя
                this.WaitingMessage = "Изменился проект ISaGRAF. Синхронизировать теги?";
                // 0 marks this as a change prompt rather than a load defect.
                this.MsgType = 0;
                this.IsChanged = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Метод-обработчик команды "Обзор" - вызывает диалог "Поиск папки"
        /// </summary>
        public void BrowsePath()
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                // Any result other than OK leaves path, tags and messages as they were.
                DialogResult result = fbd.ShowDialog();

                if (result == DialogResult.OK)
                {
                    // The path is stored before parsing, so after a failed parse it still points
                    // at the chosen folder and ApplyChanges will reparse it.
                    this.ISaGRAFProjectPath = fbd.SelectedPath;

                    bool withCheck = false;

                    // With the check on, a folder whose appli.tst hashes differently from the one
                    // already loaded is not loaded: the parse returns false with the change
                    // prompt, and the load finishes only through ApplyChanges.
                    if (this.ISaGRAFProjectPath != string.Empty)
                    {
                        withCheck = true;
                    }

                    // On false, IsChanged and WaitingMessage keep the defect or prompt that the
                    // parse set.
                    if (this.ParseISaGRAFProject(this.ISaGRAFProjectPath, withCheck))
                    {
                        // Сбрасываем информационное сообщение
                        this.IsChanged = false;
                        this.WaitingMessage = "";
                    }
                }
            }
        }

        /// <summary>
        /// Заполняет модель тегами из проекта ИСаГРАФ
        /// </summary>
        /// <param name="path">Путь к папке</param>
        /// <returns>Удалось ли выполнить синхронизацию без проблем</returns>
        public bool ParseISaGRAFProject(string path, bool withCheck)
        {
            // Проверяем существование файлов
            string dicFilePath = path + "\\appli.tst";
            // A missing file returns false before anything is read, so tags, hash and watcher stay
            // as they were.
            if (!File.Exists(dicFilePath))
            {
                this.WaitingMessage = "Не удалось загрузить теги из проекта ISaGRAF.\nНе найден файл '" + dicFilePath + "'.\nУкажите папку с проектом ISaGRAF.";
                this.MsgType = 1;
                this.IsChanged = true;

                return false;
            }

            ISaGRAFProject isaProject = null;

            // Парсим проект ИСаГРАФ
            using (MemoryStream msTst = new MemoryStream())
            {
                using (FileStream fs = File.OpenRead(dicFilePath))
                {
                    // SetLength sizes the stream so GetBuffer exposes an array of exactly the
                    // file's length, and the position stays 0, so the reader starts at the first
                    // byte; the (int) cast limits this to files under 2 GB.
                    msTst.SetLength(fs.Length);
                    fs.Read(msTst.GetBuffer(), 0, (int)fs.Length);
                }

                isaProject = new ISaGRAFProject();

                // Parsing runs before the hash check, so exceptions from a malformed line
                // propagate out of ParseISaGRAFProject and its callers even when the check would
                // have rejected the file.
                this.FillISaGRAFProject(isaProject, msTst);
            }

            if (withCheck)
            {
                // The hash is computed from a fresh read of the file. Example: the stored hash is
                // empty on the first load, so the check passes; on a later checked reload of an
                // unchanged file the two hashes match, so it passes again.
                if (!(GetMD5HashFromFile(dicFilePath).Equals(this.ISaGRAFProjectHash)) && !string.IsNullOrWhiteSpace(this.ISaGRAFProjectHash))
                {
                    this.WaitingMessage = "Изменился проект ISaGRAF. Синхронизировать теги?";
                    this.MsgType = 0;
                    this.IsChanged = true;

                    // Returning here leaves the previous tags, hash and watcher settings in place.
                    return false;
                }
            }

            // Заполняем модель
            this.IsaTagCollection.Clear();

            // These overwrite the display values even when the parse found no CRC, #NAME or #DATE
            // line, in which case they become null.
            this.AppliCRC = isaProject.CRC;
            this.AppliName = isaProject.Name;
            this.AppliDate = isaProject.Date;

            // Tags are added in the order booleans, analogs, timers, each kept in file order.
            foreach (var tag in isaProject.Booleans)
            {
                this.IsaTagCollection.Add(tag);
            }

            foreach (var tag in isaProject.Analogs)
            {
                this.IsaTagCollection.Add(tag);
            }

            foreach (var tag in isaProject.Timers)
            {
                this.IsaTagCollection.Add(tag);
            }

            this.ISaGRAFProjectPath = path;
            // This hash becomes the baseline for later checked parses.
            this.ISaGRAFProjectHash = GetMD5HashFromFile(dicFilePath);

            // Включаем слежение
            this.watcher.EnableRaisingEvents = false;
            // Events are turned off while the path changes and then turned on again, which also
            // rearms the watcher after Watcher_Changed disabled it.
            this.watcher.Path = path;
            this.watcher.Filter = @"appli.tst";
            // The message that follows carries the live collection instance, so subscribers see
            // later Clear and Add calls through it.
            this.watcher.EnableRaisingEvents = true;

            // Локально оповещаем сатальных наблюдателей об обновлении тегов
            eventAggregator.PublishOnUIThreadAsync(new OnPlcAppTagListUpdatedMessage(this.IsaTagCollection));

            return true;
        }

        /// <summary>
        /// Синхронизирует теги
        /// </summary>
        public void ApplyChanges()
        {
            // Nothing happens unless a change prompt or load defect is showing.
            if (this.IsChanged)
            {
                // This passes withCheck = false so that the hash mismatch that raised the prompt
                // does not block the resync.
                // On failure, IsChanged and WaitingMessage keep the defect the parse set.
                if (this.ParseISaGRAFProject(this.ISaGRAFProjectPath, false))
                {
                    this.IsChanged = false;
                    this.WaitingMessage = "";
                }
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets the hash be taken while another program has the file open for
        /// writing. The 16-byte digest becomes 32 lowercase hex characters, two per byte, so byte
        /// 0x0A gives "0a"; FileMode.Open throws if the file does not exist.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var md5 = new MD5CryptoServiceProvider();
                var hash = md5.ComputeHash(file);
                file.Close();

                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Maps each of the five listed TagIsaType members to its name as text.
        /// </summary>
        public static readonly Dictionary<TagIsaType, string> TagIsaTypeDictionary = new Dictionary<TagIsaType, string>
        {
            {TagIsaType.Unknown, "Unknown"},
            {TagIsaType.Boolean, "Boolean"},
            {TagIsaType.Analog, "Analog"},
            {TagIsaType.Timer, "Timer"},
            {TagIsaType.Message, "Message"}
        };

        /// <summary>
        /// Парсинг открытого файла tst
        /// </summary>
        /// <param name="isaProject"></param>
        /// <param name="stream"></param>
        private void FillISaGRAFProject(ISaGRAFProject isaProject, Stream stream)
        {
            // Disposing the reader also closes the memory stream. Each nonempty line is either a
            // header starting with @ or an entry for the current section.
            using (StreamReader sr = new StreamReader(stream))
            {
                string line = string.Empty;

                while ((line = sr.ReadLine()) != null)
                {
                    if(!string.IsNullOrEmpty(line))
                    {
                        // Удаляем все пробелы. Они мешают парсить
                        line = line.Replace(" ", "");

                        // Spaces are removed before this test, so values lose them too: "#NAME, My
                        // Plant" yields the name "MyPlant".
                        if (line.StartsWith("@"))
                        {
                            // Example: "@BOOLEANS, 12" becomes "@BOOLEANS,12", then "12", so
                            // varCnt is 12 and section 1 begins. A non-integer count makes
                            // Convert.ToInt32 throw.
                            if (line.StartsWith("@BOOLEANS,"))
                            {
                                line = line.Replace("@BOOLEANS,", "");

                                this.varCnt = Convert.ToInt32(line);

                                // The count only decides whether the section is entered; entries
                                // are not counted against it. With a count of 0, sectionId keeps
                                // its previous value.
                                if (this.varCnt > 0)
                                {
                                    this.sectionId = 1;
                                }
                            }
                            else if (line.StartsWith("@ANALOGS,"))
                            {
                                line = line.Replace("@ANALOGS,", "");

                                this.varCnt = Convert.ToInt32(line);

                                if (this.varCnt > 0)
                                {
                                    this.sectionId = 2;
                                }
                            }
                            else if (line.StartsWith("@TIMERS,"))
                            {
                                line = line.Replace("@TIMERS,", "");

                                this.varCnt = Convert.ToInt32(line);

                                if (this.varCnt > 0)
                                {
                                    this.sectionId = 3;
                                }
                            }
                            else if (line.StartsWith("@ISA_SYMBOLS,"))
                            {
                                // The rest of the header line is taken as the CRC, and section 4
                                // is entered whatever that text is.
                                line = line.Replace("@ISA_SYMBOLS,", "");

                                isaProject.CRC = line;

                                this.sectionId = 4;
                            }
                            else
                            {
                                // Any other header ends the current section, and entry lines are
                                // then skipped until a known header appears.
                                this.sectionId = 0;
                                this.varCnt = 0;
                            }
                        }
                        else
                        {
                            // Entry lines are dropped when sectionId is 0, which covers lines
                            // before any header, because no case matches.
                            string[] split;
                            ushort addr = 0;
                            string varName = string.Empty;

                            switch (this.sectionId)
                            {
                                case 1:
                                    split = line.Split(',');

                                    try
                                    {
                                        // Example: a first field "0x1003" loses its first two
                                        // characters, and "1003" parsed as hex gives 4099. A field
                                        // shorter than two characters, a non-hex rest or a value
                                        // above FFFF throws, and the catch rethrows unchanged.
                                        addr = Convert.ToUInt16(split[0].Remove(0,2), 16);
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }

                                    // A line with no comma has no second field, and this index
                                    // throws.
                                    varName = split[1];

                                    IsaVariable boolTmp = new IsaVariable(addr, varName);

                                    isaProject.Booleans.Add(boolTmp);

                                    break;
                                case 2:
                                    split = line.Split(',');

                                    try
                                    {
                                        addr = Convert.ToUInt16(split[0].Remove(0, 2), 16);
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }

                                    varName = split[1];

                                    IsaVariable analTmp = new IsaVariable(addr, varName);

                                    isaProject.Analogs.Add(analTmp);

                                    break;
                                case 3:
                                    split = line.Split(',');

                                    try
                                    {
                                        addr = Convert.ToUInt16(split[0].Remove(0, 2), 16);
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }

                                    varName = split[1];

                                    IsaVariable timTmp = new IsaVariable(addr, varName);

                                    isaProject.Timers.Add(timTmp);

                                    break;
                                case 4:
                                    split = line.Split(',');

                                    // Only #NAME and #DATE are read in the symbols section. If
                                    // either appears more than once, the later line wins.
                                    if(split[0].Equals(@"#NAME", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        isaProject.Name = split[1];
                                    }

                                    if (split[0].Equals(@"#DATE", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        isaProject.Date = split[1];
                                    }

                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
#pragma warning disable CS1591
    /// <summary>
    /// Two variables are equal when their name and type match, even if their addresses differ.
    /// </summary>
    public class IsaVariable : IEquatable<IsaVariable>
    {
        /// <summary>
        /// IsaType is derived once in the constructor, so setting Address later leaves IsaType
        /// unchanged.
        /// </summary>
        public ushort Address { get; set; }

        public string Name { get; private set; }

        public TagIsaType IsaType { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Конструктор переменой ISaGraf
        /// </summary>
        /// <param name="address"></param>
        /// <param name="name"></param>
        public IsaVariable(ushort address, string name)
        {
            this.Address = address;
            this.Name = name;

            // The type is the top four bits of the address: 0x2005 >> 12 is 2, so IsaType is the
            // TagIsaType with numeric value 2.
            this.IsaType = (TagIsaType)((address >> 12) & 0xF);
        }

        #region Переопределение методов
        public override bool Equals(object obj)
        {
            return this.Equals(obj as IsaVariable);
        }

        /// <summary>
        /// Сравнивает сигналы по имени и типу
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(IsaVariable other)
        {
            // Address and Description take no part in equality.
            return
            other != null &&
            this.Name == other.Name &&
            this.IsaType == other.IsaType;
        }

        /// <summary>
        /// The hash combines the same two fields as Equals, so equal variables hash alike; the
        /// default string comparer gives a null Name a hash of 0.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -243844509;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Name);
            hashCode = hashCode * -1521134295 + this.IsaType.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Переопределяем для корректной сортировки
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Name;
        }
        #endregion
    }

    /// <summary>
    /// Класс, в котором хранятся данные распарсенного проекта ИСаГРАФ
    /// </summary>
    internal class ISaGRAFProject
    {
        /// <summary>
        /// CRC проекта
        /// </summary>
        public string CRC;

        /// <summary>
        /// Имя проекта
        /// </summary>
        public string Name;

        /// <summary>
        /// Дата проекта
        /// </summary>
        public string Date;

        /// <summary>
        /// Список дискретных переменных
        /// </summary>
        public List<IsaVariable> Booleans = new List<IsaVariable>();

        /// <summary>
        /// Список аналоговых переменных
        /// </summary>
        public List<IsaVariable> Analogs = new List<IsaVariable>();

        /// <summary>
        /// Список переменных-таймеров
        /// </summary>
        public List<IsaVariable> Timers = new List<IsaVariable>();

        /// <summary>
        /// CRC, Name and Date stay null unless the parser finds matching lines, and the three lists
        /// start empty.
        /// </summary>
        public ISaGRAFProject()
        {

        }
    }

    /// <summary>
    /// Сообщение о том, что ТПП успешно загружена
    /// </summary>
    public class OnPlcAppTagListUpdatedMessage
    {
        public ObservableCollection<IsaVariable> TagList { get; private set; }

        /// <summary>
        /// Конструктор сообщения о том, что ТПП успешно загружена
        /// </summary>
        /// <param name="tagList">Список тегов</param>
        public OnPlcAppTagListUpdatedMessage(ObservableCollection<IsaVariable> tagList)
        {
            // This stores the view model's own collection, not a copy, so a later reparse clears
            // and refills the same instance that subscribers hold.
            this.TagList = tagList;
        }
    }
#pragma warning restore CS1591
}
