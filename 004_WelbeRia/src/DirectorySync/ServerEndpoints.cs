/*
 * Holds back-end and front-end endpoint strings; both start null despite being non-nullable.
 */
#nullable enable
namespace DirectorySync;

public class ServerEndpoints
{
	public string BackEnd { get; set; } = default!;
	
	public string FrontEnd { get; set; } = default!;
}
