/*
 * Encodes and decodes text by substituting characters from a fixed two-column table. encrypte
 * looks up each character in column 0 and emits column 1, and decrypte does the reverse. Unmapped
 * characters become '\0'.
 */
namespace DorneVel
{
 public class cryptage
    {
        /// <summary>
        /// 66 rows: lowercase letters, digits 1 to 9, '#', ':', '/', '.', space and uppercase
        /// letters. The loops in both methods hard-code this count.
        /// </summary>
        public char[,] tab = new char[,] {
                {'a','c'},
{'b','e'},
{'c','g'},
{'d','i'},
{'e','k'},
{'f','m'},
{'g','o'},
{'h','q'},
{'i','s'},
{'j','u'},
{'k','w'},
{'l','y'},
{'m','1'},
{'n','3'},
{'o','5'},
{'p','7'},
{'q','9'},
{'r',':'},
{'s','.'},
{'t','b'},
{'u','d'},
{'v','f'},
{'w','h'},
{'x','j'},
{'y','l'},
{'z','n'},
{'1','p'},
{'2','r'},
{'3','t'},
{'4','v'},
{'5','x'},
{'6','z'},
{'7','2'},
{'8','4'},
{'9','6'},
{'#','8'},
{':','/'},
{'/','a'},

{'.','#'},
{' ',' '},

{'A','C'},
{'B','E'},
{'C','G'},
{'D','I'},
{'E','K'},
{'F','M'},
{'G','O'},
{'H','Q'},
{'I','S'},
{'J','U'},
{'K','W'},
{'L','Y'},
{'M','!'},
{'N','%'},
{'O','&'},
{'P','-'},
{'Q','?'},
{'R','*'},
{'S','_'},
{'T','B'},
{'U','D'},
{'V','F'},
{'W','H'},
{'X','J'},
{'Y','L'},
{'Z','N'}

            };

        public string encrypte(string code)
        {
            string resultat="";
            string source = code;

            for (int i = 0; i < source.Length; i++)
            {
                char choix = source[i];
                char dest = '\0';
                // The scan has no break, so if a character matched several rows the last one would
                // win. A character with no row, such as '0', stays '\0'.
                for (int x = 0; x < 66; x++)
                {
                    if (choix == tab[x, 0])
                    { dest = tab[x, 1]; }
                } 
                // The output always has the same length as the input, one character per input
                // character.
                resultat += dest;
            }
            return resultat;
           }

        public string decrypte(string code)
        {
            string resultat = "";
            string source = code;

            for (int i = 0; i < source.Length; i++)
            {
                char choix = source[i];
                char dest = '\0';
                for (int x = 0; x < 66; x++)
                {
                    // Decoding matches against column 1 and returns column 0, so
                    // decrypte(encrypte(s)) gives s back only when every character of s is in
                    // column 0.
                    if (choix == tab[x, 1])
                    { dest = tab[x, 0]; }
                }
                resultat += dest;
            }
            return resultat;
           }
        
    }

}
