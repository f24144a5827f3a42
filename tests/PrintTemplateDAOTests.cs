/*
 * Tests PrintTemplateDAO against a folder tree under the temp directory that belongs to one test
 * instance and is removed in Dispose. Write fills a folder with files whose text is that folder's
 * path, so reading a returned file shows which folder it came from. List opens its own unit of
 * work and calls GetDefaultTemplate with a "cn" search on FileName and a page size of 2. The tests
 * cover listing with the custom-copy flag, lookup of default and custom files, deletion of only
 * the user's copies, and the errors for a missing folder or an outside name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IS.DaldeNia.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Infrastructure.ParamQuery;
using Xunit;

namespace IS.DaldeNia.DAL.NSI.Tests
{
    /// <summary>
    /// Each test gets its own template folder: default templates in templates/Бланки, the user's
    /// copies in templates/Бланки/custom/user.
    /// </summary>
    public class PrintTemplateDAOTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh, unique root and
        /// never sees files left by another test.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), TestDatabase.Unique("templates"));
        private readonly string _default;
        private readonly string _custom;

        public PrintTemplateDAOTests()
        {
            _default = Path.Combine(_root, "templates", "Бланки");
            _custom = Path.Combine(_default, "custom", "user");
        }

        public void Dispose()
        {
            // Tests that throw before writing anything leave no root, and Directory.Delete on a
            // missing folder would throw.
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        private static void Write(string folder, params string[] names)
        {
            Directory.CreateDirectory(folder);
            // Each file holds the full path of its own folder, which
            // FileInfoIsFoundForDefaultAndCustomTemplates uses to tell the default copy from the
            // custom one.
            foreach (var name in names)
                File.WriteAllText(Path.Combine(folder, name), folder);
        }

        /// <summary>
        /// The page size is fixed at 2, so with three matches page 1 holds two rows and page 2
        /// holds one.
        /// </summary>
        private List<PrintTemplate> List(string sort, string search, int page, out int count)
        {
            using (var uow = TestDatabase.Open())
                return new PrintTemplateDAO(uow, _root, "user").GetDefaultTemplate(sort,
                    new Dictionary<string, SearchItem> { { "FileName", new SearchItem { Value = search } } },
                    new Dictionary<string, string> { { "FileName", "cn" } }, page, 2, out count);
        }

        [Fact]
        public void DefaultTemplatesAreListedWithSearchSortPageAndTotal()
        {
            // Only the default folder decides what is listed. Другой.docx exists only in custom
            // and is not counted, and Справка.docx fails the "акт" search.
            Write(_default, "Акт1.docx", "Акт2.docx", "Акт3.docx", "Справка.docx");
            Write(_custom, "Акт2.docx", "акт3.docx", "Другой.docx");
            int count;
            // The search "акт" matches Акт1, Акт2 and Акт3 despite the case difference, giving a
            // count of 3. Sorted descending, page 1 is Акт3, Акт2.
            var first = List("FileName desc", "акт", 1, out count);
            Assert.Equal(3, count);
            // Акт2 has an exact custom copy and is flagged. Акт3 is expected unflagged even though
            // custom holds акт3.docx, which differs only in case.
            Assert.Equal(new[] { "Акт3.docx:False", "Акт2.docx:True" }, first.Select(x => x.FileName + ":" + x.IsHasCustom));
            // With no sort the expected order is Акт1, Акт2 on page 1, which leaves Акт3 alone on
            // page 2.
            Assert.Equal(new[] { "Акт3.docx" }, List(null, "акт", 2, out count).Select(x => x.FileName));
        }

        [Fact]
        public void FileInfoIsFoundForDefaultAndCustomTemplates()
        {
            Write(_default, "Акт.docx");
            Write(_custom, "Акт.docx");
            using (var uow = TestDatabase.Open())
            {
                var dao = new PrintTemplateDAO(uow, _root, "user");
                Assert.Equal(_default, File.ReadAllText(dao.GetFileInfoByName("Акт.docx", false).FullName));
                Assert.Equal(_custom, File.ReadAllText(dao.GetFileInfoByName("Акт.docx", true).FullName));
            }
        }

        [Fact]
        public void DeleteRemovesOnlyTheUsersFile()
        {
            Write(_default, "Акт.docx", "Справка.docx");
            Write(_custom, "Акт.docx", "Справка.docx");
            using (var uow = TestDatabase.Open())
            {
                var dao = new PrintTemplateDAO(uow, _root, "user");
                // Both delete paths are checked: Delete, and DeleteAndCommit inside the same unit
                // of work.
                dao.Delete(new PrintTemplate { FileName = "Акт.docx" });
                dao.DeleteAndCommit(new PrintTemplate { FileName = "Справка.docx" });
            }
            Assert.Empty(Directory.GetFiles(_custom));
            // The default templates with the same names must survive.
            Assert.Equal(2, Directory.GetFiles(_default).Length);
        }

        [Fact]
        public void MissingDefaultFolderThrowsAndMissingCustomFolderMarksNothing()
        {
            int count;
            // The root does not exist yet, so the default folder is missing and listing throws a
            // plain Exception.
            var error = Assert.Throws<Exception>(() => List(null, null, 1, out count));
            Assert.StartsWith("Не указан путь к файлам шаблонов бланков", error.Message);
            Write(_default, "Акт.docx");
            // With the default folder present but no custom folder, listing works and the single
            // template is unflagged.
            Assert.False(List(null, null, 1, out count).Single().IsHasCustom);
        }

        [Fact]
        public void NameOutsideTheFolderOrMissingFileIsNotFound()
        {
            Write(_default, "Акт.docx");
            // Чужой.docx sits one level above the default folder, so "../Чужой.docx" would reach a
            // real file. The expected FileNotFoundException shows that names leading out of the
            // folder are not resolved.
            Write(Path.Combine(_root, "templates"), "Чужой.docx");
            using (var uow = TestDatabase.Open())
            {
                var dao = new PrintTemplateDAO(uow, _root, "user");
                Assert.Throws<FileNotFoundException>(() => dao.GetFileInfoByName("../Чужой.docx", false));
                Assert.Throws<FileNotFoundException>(() => dao.GetFileInfoByName("Нет.docx", false));
            }
        }
    }
}
