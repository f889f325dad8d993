/*
 * Builds text ids for records from a company or user number plus the current time.
 * LetterPad.Encode turns each decimal digit into a letter from A to J and pads short results at
 * the front with random letters from K to Z. NumericalTimeStamp supplies the time as a number.
 * Each public GUID method calls one of two private builders, which join these encoded pieces with
 * no separator.
 */
using System.Text;

namespace GalroVex.Database {

	/// <summary>
	/// Encodes a number to be more unique than simply 1, 2, 3...
	/// </summary>
	public class LetterPad {
		public LetterPad() {
		}

		/// <summary>
		/// Encodes the specified number into pseudorandom letters.
		/// </summary>
		/// <param name="number">Number.</param>
		/// <param name="size">Size.</param>
		public static string Encode(long number, int size = 6) {
			var buffer = new StringBuilder();
			// One shared generator, so ids made at the same moment still get their own padding.
			var random = System.Random.Shared;

			// A do-while, so zero still yields one digit and 0 becomes "A". Digits are read from
			// the lowest and inserted at the front, so 42 gives "C" and then "EC".
			do {
				long remainder = number % 10;
				buffer.Insert(0, EncodeIndividualDigit(remainder));
				number /= 10;
			} while (number != 0);

			while (buffer.Length < size) {
				// The upper bound of Next is exclusive, so padding letters run from K to Z and
				// never match a digit letter: 42 at size 6 becomes four random letters followed by
				// "EC".
				var chance = random.Next(10, 26);
				buffer.Insert(0, EncodeIndividualDigit(chance));
			}

			return buffer.ToString();
		}

		static char EncodeIndividualDigit(long digit) {
			return (char)('A' + digit % 26);
		}
		public static long NumericalTimeStamp(System.DateTime? input = null) {
			// Formats the given time, or UTC now, as two-digit year through milliseconds, which is
			// at most 15 digits, and parses it as a long. Encoded, it is longer than six letters,
			// so it gets no padding.
			return System.Convert.ToInt64((input == null ? System.DateTime.UtcNow : input.Value).ToString("yyMMddHHmmssfff"));
		}
	}

	public static class GUID {
        

		public static string Attachment(int companyID, int userID) {
			return CompanyUserTimeStamp(companyID, userID);
		}

        public static string EmploymentDetails(int userID) {
            return EitherOrTimeStamp(userID);
        }

		public static string Job(int companyID, int userID) {
			return CompanyUserTimeStamp(companyID, userID);
		}

		public static string JobService(int companyID, int userID) {
			return CompanyUserTimeStamp(companyID, userID);
		}

		public static string Location(int companyID) {
			return EitherOrTimeStamp(companyID);
		}
        
		public static string Note(int companyID, int userID) {
			return CompanyUserTimeStamp(companyID, userID);
		}

		public static string CompanyService(int companyID) {
			return EitherOrTimeStamp(companyID);
		}

		public static string Client(int companyId) {
			return LetterPad.Encode(companyId) + LetterPad.Encode(LetterPad.NumericalTimeStamp());
		}

        public static string JobTask(int companyID, int userID) {
            return CompanyUserTimeStamp(companyID, userID);
        }
        
        public static string TimeEntry(int userID) {
            return EitherOrTimeStamp(userID);
        }
        
		public static string UserPermission(int userID) {
            return EitherOrTimeStamp(userID);
        }

		static string CompanyUserTimeStamp(int companyID, int userID) {
			var stringID = new StringBuilder();
			stringID.Append(LetterPad.Encode(companyID));
			stringID.Append(LetterPad.Encode(userID));
			stringID.Append(LetterPad.Encode(LetterPad.NumericalTimeStamp()));
			return stringID.ToString();
		}

		static string EitherOrTimeStamp(int companyOrUserID) {
			var stringID = new StringBuilder();
			stringID.Append(LetterPad.Encode(companyOrUserID));
			stringID.Append(LetterPad.Encode(LetterPad.NumericalTimeStamp()));
			return stringID.ToString();
		}
	}
}
