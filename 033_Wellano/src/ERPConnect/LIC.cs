/*
 * Validates a license key held in static state. SetLic stores the key and calls IsValid, which
 * checks the key's form, then the expiration date, then the inactive serial numbers, and throws
 * ERPException at the first failure. IsKeyValid also sets ExpirationDate from the key, so it must
 * run before IsExpired reads it.
 */
using System;

namespace ERPConnect
{
	public static class LIC
   {
      private static string licenseKey = null;

		public static DateTime ExpirationDate { get; private set; } = new DateTime(2024, 08, 12, 0, 0, 0, DateTimeKind.Utc);

		private static bool IsExpired
      {
         get
         {
		    return DateTime.Now > ExpirationDate;
         }
      }

		public static void SetLic(string key)
      {
         licenseKey = key;

         IsValid();
      }

		private static bool IsKeyValid()
      {
         // A null or empty key passes this check, so IsExpired then judges the preset
         // ExpirationDate.
         if (string.IsNullOrEmpty(licenseKey))
            return true;

         char[] chars = licenseKey.ToCharArray();
         if (chars.GetLength(0) < 10)
            return false;

         int key = 0;
         
		 // Sums the character codes of the first 10 characters. Convert.ToByte throws
		 // OverflowException for any character above code 255.
		 for (int i = 0; i < 10; i++)
         {
	 		byte value = Convert.ToByte(chars[i]);
			checked
			{
		    	key = key + value;
			}
         }

         if(key == 650)
         {
			 ExpirationDate = new DateTime(2100, 01, 01, 0, 0, 0);
			 return true;
         }

         // Each point above 650 adds one month to the base date, so a sum of 652 gives the base
         // date plus two months. Sums below 650 fail and leave ExpirationDate as it was.
         if(key > 650)
         {
            DateTime date = new DateTime(2005, 8, 1, 0, 0, 0);
			checked
			{
				date = date.AddMonths(key - 650);
			}

			ExpirationDate = date;
			return true;
         }

         return false;
      }

      /// <summary>
      /// Checks the validity of the maintenance.
      /// </summary>
      /// <returns><c>true</c> if maintenance expired lic; otherwise, <c>false</c>.</returns>
      private static bool IsMaintenanceExpired()
      {
         if (string.IsNullOrEmpty(licenseKey) || InactiveSerialNumbers.list == null)
            return false;

         // Here the key has at least 10 characters because IsValid runs IsKeyValid first. Entries
         // are matched on their first 10 characters, ignoring case.
         var licenseWithoutHashCodeChecksum = licenseKey.Substring(0, 10);
         foreach (var inActiveLicence in InactiveSerialNumbers.list)
         {
             if (inActiveLicence != null && 10 <= inActiveLicence.Length && licenseWithoutHashCodeChecksum.Equals(inActiveLicence.Substring(0, 10), StringComparison.OrdinalIgnoreCase))
             {
                 return true;
             }
         }

         return false;
      }

		public static bool IsValid()
      {
         if (!IsKeyValid())
         {
             throw new ERPException("License is not valid. Please check your license key or contact support.");
         }

		 if (IsExpired)
         {
		     throw new ERPException("License has expired. Please check your license key or contact support.");
         }

         if (IsMaintenanceExpired())
		 {
             throw new ERPException("Your maintenance for license '" + licenseKey + "' has expired. Please contact support.");
		 }

         return true;
      }
   }
}
