using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
	/// <summary>
	/// Состояние регистрации.
	/// </summary>
	public enum EducationRegistrationStatus
	{

		/// <summary>
		/// Успешно.
		/// </summary>
		Ok = 1,

		/// <summary>
		/// Талон не найден.
		/// </summary>
		TicketNotFound = 2,
		
		/// <summary>
		/// Не верное указано мета.
		/// </summary>
		TicketWrongPlace = 3,

		/// <summary>
		/// No member is 0, so a default-initialised status matches none of these, Ok included.
		/// </summary>
		WrongTicketNumber = 4,

		WrongClass = 5,
		
		WrongClassPlace = 6,
	}
}
