/*
 * Lists, reads and deletes print template files on disk. Default templates sit under a base
 * folder, and user copies sit in a per-user folder under its custom branch. The listing marks each
 * default template that has a custom copy with the same file name. It then filters, sorts and
 * pages in memory. File lookup checks that the resolved path stays inside the chosen folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.DAL.Common;
using IS.DaldeNia.Platform.DAL.Common;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;

namespace IS.DaldeNia.DAL.NSI
{
    public class PrintTemplateDAO : AbstractDAO<PrintTemplate>
    {

        private readonly string _baseTemplateFolder;
        private readonly string _userTemplateDir;
        private const string templatesDir = "templates";
        private const string blankDir = "Бланки";
        private const string customDir = "custom";
            
        
        /// <summary>
        /// Leaves both folder fields null, and string interpolation puts nothing in their place in
        /// the built paths.
        /// </summary>
        public PrintTemplateDAO(UnitOfWork unitOfWork)
            : base(unitOfWork)
        {
        }

        public PrintTemplateDAO(UnitOfWork unitOfWork, string baseTemplateFolder, string userTemplateDir) : this(unitOfWork)
        {
            _baseTemplateFolder = baseTemplateFolder;
            _userTemplateDir = userTemplateDir;
        }

        public string DefaultTemplatesDir()
        {
            return $"{_baseTemplateFolder}\\{templatesDir}\\{blankDir}";
        }

        public string CustomTemplatesDir()
        {
            return $"{_baseTemplateFolder}\\{templatesDir}\\{blankDir}\\{customDir}\\{_userTemplateDir}";
        }

        private bool TryGetTemplates(string path, out List<PrintTemplate> printTemplates)
        {
            // Set before the existence check, so the caller gets a non-null list, empty when the
            // folder is missing.
            printTemplates = new List<PrintTemplate>();

            if (Directory.Exists(path))
            {
                printTemplates = Directory.GetFiles(path).Select(x => new PrintTemplate
                {
                    FileName = Path.GetFileName(x)
                }).ToList();

                return true;
            }

            return false;
        }

        public List<PrintTemplate> GetDefaultTemplate(string sort, 
            Dictionary<string, SearchItem> searchDictionary,
            Dictionary<string, string> searchTypeDictionary,
            int? page, int? limit, out int count)
        {
            var customTemplates = new List<PrintTemplate>();

            //Получить все стандартные шаблоны
            if (TryGetTemplates(DefaultTemplatesDir(), out var printTemplates))
            {

                // A missing custom folder leaves this list empty, so every template gets
                // IsHasCustom false.
                TryGetTemplates(CustomTemplatesDir(), out customTemplates);

                var itemsList = printTemplates.Select(x => new PrintTemplate
                {
                    FileName = Path.GetFileName(x.FileName),

                    IsHasCustom = customTemplates.Any(z => z.FileName == Path.GetFileName(x.FileName))

                }).WhereDynamic(searchDictionary, searchTypeDictionary).OrderDynamic(sort, nameof(PrintTemplate.FileName)).ToList();

                // Counted after filtering and before paging, so it is the total across all pages.
                count = itemsList.Count();

                // Page and limit default to 1 and 40. Page 3 with limit 40 skips 80 items and
                // takes the next 40.
                return itemsList.Skip(((page ?? 1) - 1) * (limit ?? 40)).Take(limit ?? 40).ToList();
            }

            throw new Exception("Не указан путь к файлам шаблонов бланков. Проверьте настройки web.config");
        }


        public FileInfo GetFileInfoByName(string name, bool isCustomTemplate)
        {
            var templatesPath = isCustomTemplate ? CustomTemplatesDir() : DefaultTemplatesDir();

            if (!Directory.Exists(templatesPath))
                throw new DirectoryNotFoundException("Не найдена директория. Проверьте путь к файлам шаблонов в web.config");

            // The name is appended as given and may hold relative segments; the inside-folder
            // check below decides whether it is accepted.
            var filePath = templatesPath + "/" + name;

            if (!File.Exists(filePath) || !IsInsideFolder(templatesPath, filePath))
                throw new FileNotFoundException("Файл " + name + " не найден. Проверьте путь к файлам шаблонов в web.config");

            return new FileInfo(filePath);
        }

        private static bool IsInsideFolder(string folder, string filePath)
        {
            var folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves "..", so a name like "..\x.docx" ends up outside the folder and
            // returns false.
            return Path.GetFullPath(filePath).StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// При удалении без commit - не возвращается имя файла и не удаляется сам файл
        /// </summary>
        public override void Delete(PrintTemplate template)
        {
            // Calls straight through, so the file is gone even if the caller never commits.
            DeleteAndCommit(template);
        }

        public override void DeleteAndCommit(PrintTemplate template)
        {
            // Removes only the custom copy, found by file name. A missing file throws
            // FileNotFoundException, and nothing in the database changes.
            GetFileInfoByName(template.FileName, true).Delete();
        }
    }
}
