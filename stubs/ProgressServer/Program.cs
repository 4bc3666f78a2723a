// A plain stand-in for the game's progress server: prints each report and answers with a short text.
WebApplication app = WebApplication.Create(args);
app.MapGet("/ludum/", (string pid, string plat, int iter) => {
	Console.WriteLine($"Report: player {pid} on {plat} at level {iter}");
	return "ok";
});
app.Run("http://127.0.0.1:5048");
