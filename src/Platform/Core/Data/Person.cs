using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Core.Data;

namespace IS.DaldeNia.Platform.Core.Data
{
    /// <summary>
    /// An owner in the register, physical or juridical. Rows sharing a Number are versions of one
    /// person, told apart by Version.
    /// </summary>
    public class Person
    {
        public long Id { get; set; }

        public long Number { get; set; }

        public int Version { get; set; }

        public bool IsActive { get; set; }

        public long? Inspectorate_Id { get; set; }

        public virtual Inspectorate Inspectorate { get; set; }

        public long Region_Id { get; set; }

        public virtual Region Region { get; set; }

        public string District { get; set; }

        public string RegionDistrict { get; set; }

        public string City { get; set; }

        public string Village { get; set; }

        public string OkatoCode { get; set; }

        public string Inn { get; set; }

        public string Name { get; set; }

        public string Fullname { get; set; }

        /// <summary>
        /// The address as the register shows it: region (when loaded), district, city, area and
        /// village, those that are set.
        /// </summary>
        public string FullAddress
        {
            get { return string.Join(", ", new[] { Region?.Name, RegionDistrict, City, District, Village }.Where(x => !string.IsNullOrEmpty(x))); }
        }

        public string Note { get; set; }

        public long? ActivityType_Id { get; set; }

        public virtual ActivityType ActivityType { get; set; }

        public string EmpoweredSurname { get; set; }

        public string EmpoweredFirstname { get; set; }

        public string EmpoweredMiddlename { get; set; }

        public string EmpoweredIdentityDocumentNumber { get; set; }

        public DateTime? EmpoweredIdentityDocumentIssueDate { get; set; }

        public string EmpoweredIdentityDocumentIssued { get; set; }

        public long? EmpoweredIdentityDocumentType_Id { get; set; }

        public virtual IdentityDocumentType EmpoweredIdentityDocumentType { get; set; }

        public virtual ICollection<PaymentDocument> PaymentDocument { get; set; }

        /// <summary>
        /// Checks the control digits of an INN: ten digits for an organisation, twelve for a
        /// physical person.
        /// </summary>
        public static bool CheckInn(string inn)
        {
            if (inn == null || (inn.Length != 10 && inn.Length != 12) || !inn.All(char.IsDigit))
                return false;
            var d = inn.Select(c => c - '0').ToArray();
            if (d.Length == 10)
                return ControlDigit(d, 2, 4, 10, 3, 5, 9, 4, 6, 8) == d[9];
            return ControlDigit(d, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8) == d[10]
                && ControlDigit(d, 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8) == d[11];
        }

        private static int ControlDigit(int[] digits, params int[] weights)
        {
            return weights.Select((w, i) => w * digits[i]).Sum() % 11 % 10;
        }
    }
}
