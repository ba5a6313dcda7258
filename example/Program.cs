// Plays the host: one command a line from standard input; an optional argument seeds Random.
Mundo mundo = new Mundo(args.Length > 0 ? int.Parse(args[0]) : (int?)null);
string linha;
while ((linha = System.Console.ReadLine()) != null) mundo.Executar(linha);
