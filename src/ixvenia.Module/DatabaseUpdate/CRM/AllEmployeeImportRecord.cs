/*
 * Immutable positional record holding one employee's name parts and e-mail address.
 */
namespace ixvenia.Module.DatabaseUpdate.CRM;

public record AllEmployeeImportRecord(string LastName, string MiddleName, string FirstName, string Email);
