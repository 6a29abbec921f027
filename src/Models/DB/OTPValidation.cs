/*
 * A one-time code stored with a data string and a numeric type.
 */
namespace Models.DB;

public class OTPValidation
{
    public int Id { get; set; }
    public string Data { get; set; }
    public int Type { get; set; }
    public string Code { get; set; }
}
