/*
 * Console entry point that opens a PostgresConnection, builds a Tulajdonos from it, then runs a
 * batch of operations once and again at intervals for as long as the process lives. The static pc
 * and tulajdonos fields are shared by every helper, and both are used by LogException when it
 * writes errors. Startup tries the Tulajdonos constructor up to five times on socket errors and
 * exits on any other failure. After startup, a heartbeat call runs every 30 seconds, and the batch
 * reruns when the elapsed time reaches the configured interval. Each stage catches its own
 * exceptions, so one failure never stops the loop.
 */
using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using Soltetor.Utils;
using Soltetor.OnlineSzamla.Data;

namespace OnlineSzamla.Konzol
{
    class Program
    {
        /// <summary>
        /// Set first in Main. Every helper below reads it, so they assume Main has already assigned
        /// it.
        /// </summary>
        private static PostgresConnection pc;
        /// <summary>
        /// Can still be null at logging time if the Tulajdonos constructor failed. LogException
        /// passes it along as it is.
        /// </summary>
        private static Tulajdonos tulajdonos;

        /// <summary>
        /// Passed as a callback to the InvoiceManager and TaxPayerManager calls, so their progress
        /// messages go to both the debug log and the console.
        /// </summary>
        private static void LogInfo(string message)
        {
            MultiDebug.WriteInfo(message);
            Console.WriteLine(message);
        }

        /// <summary>
        /// Writes to four sinks in order. If an earlier sink throws, the later ones are skipped and
        /// the exception reaches the caller.
        /// </summary>
        private static void LogException(Exception ex)
        {
            MultiDebug.WriteException(ex);
            Multiker.MultikerHibaNaplozas(tulajdonos, $"program:38: {ex.GetType().Name} Message : {ex.Message} Detail: {ex.StackTrace}");
            Multiker.HibaNaplozas(pc, $"{ex.GetType().Name} Message : {ex.Message}");
            Console.WriteLine(ex.ToString());
        }

        /// <summary>
        /// Returns null when extracting the response throws, so callers must null-check before
        /// reading result.
        /// </summary>
        private static GeneralErrorResponse GetWebErrorResponse(WebException ex)
        {
            GeneralErrorResponse gerror = null;

            try
            {
                gerror = ex.GetWebErrorResponse();
            }
            catch (NullReferenceException nex)
            {
                LogException(nex);
            }
            catch (Exception err)
            {
                LogException(err);
            }

            return gerror;
        }

        private static void Kuldes()
        {
            try
            {
                InvoiceManager.SzamlakKuldese(pc, tulajdonos, LogInfo);
                LogInfo("A számlák küldése megtörtént!");
            }
            catch (WebException ex)
            {
                GeneralErrorResponse gerror = GetWebErrorResponse(ex);
                // If no response could be extracted, nothing further is printed or written here.
                if (gerror != null)
                {
                    Console.WriteLine(gerror.result.message);
                    gerror.LogErrorToFile();
                }
            }
            catch (Exception err)
            {
                LogException(err);
            }
        }

        private static void Fogadas()
        {
            try
            {
                InvoiceManager.SzamlakAllapotanakLekerdezese(pc, tulajdonos, LogInfo);
                LogInfo("A számlák állapotának lekérdezése megtörtént!");
            }
            catch (WebException ex)
            {
                GeneralErrorResponse gerror = GetWebErrorResponse(ex);
                if (gerror != null)
                {
                    // Unlike Kuldes, the parsed error is printed but not written to a file.
                    Console.WriteLine(gerror.result.message);
                }
            }
            catch (Exception err)
            {
                LogException(err);
            }
        }    

        private static void MuveletekFuttatasa()
        {
            try
            {
                Directories.CreateXMLDirectory();
                // Any nonzero value counts as a run in progress, and the whole batch is skipped
                // for this cycle.
                bool folyamatban = Multiker.OnlineSzamlaKuldoProgramKommunikacioFolyamatban(pc) != 0;

                if (!folyamatban)
                {
                    // The start marker is written before the steps, which run in a fixed order.
                    // Kuldes and Fogadas catch their own errors, but if MultikerNaplozas throws,
                    // every later step is skipped and the exception lands in the outer catch.
                    Multiker.OnlineSzamlaKuldoProgramKommunikacioKezdetJelzo(pc);

                    Console.WriteLine("Multiker naplózás indul!");
                    Multiker.MultikerNaplozas(pc, tulajdonos);
                  
                    Console.WriteLine("Számlák küldése indul!");
                    Kuldes();

                    Console.WriteLine("Számlák fogadása indul!");
                    Fogadas();

                    Console.WriteLine("Partner adószámok ellenőrzése indul!");
                    TaxPayerManager.PartnerAdoszamokEllenorzese(pc, LogInfo);
                }
                else
                {
                    Console.WriteLine("Az indítás nem lehetséges! (nem régen indult egy kommunikációs folyamat)");
                }                
            }          
            catch (Exception err)
            {
                LogException(err);
            }
        }

        static void Main(string[] args)
        {  
            // A failure on attempt 5 raises the counter to 6, which is above 5, so at most five
            // attempts run, with four 10-second waits between them.
            int resolvattempt = 1;
            bool connected = false;

            try
            {
                pc = new PostgresConnection();
                MultiDebug.Init(pc.Database);
            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message);
                MultiDebug.WriteException(e);
                Multiker.MultikerHibaNaplozas(tulajdonos, $"program:164: {e.GetType().Name} Message : {e.Message} Detail: {e.StackTrace}");
                Multiker.HibaNaplozas(pc, $"{e.GetType().Name} Message : {e.Message}");
                return;
            }

            // Built once before the loop so the error logging in the catch blocks gets a
            // Tulajdonos even when the first attempt inside the loop fails. Its errors are left to the loop.
            try
            {
                tulajdonos = new Tulajdonos(pc);
            }
            catch
            {
            }
            // Only a SocketException leads to a retry. Any other exception ends the program at
            // once.
            do
            {
                try
                {
                    MultiDebug.WriteInfo($"Kapcsolódási kísérlet a szerverhez, {resolvattempt}.");
                    // Runs on each attempt and replaces the instance built before the loop.
                    tulajdonos = new Tulajdonos(pc);
                    Directories.CreateXMLDirectory();
                    connected = true;
                }
                catch (SocketException errsock)
                {
                    MultiDebug.WriteException(errsock);
                    Multiker.MultikerHibaNaplozas(tulajdonos, $"program:191: {errsock.GetType().Name} Message : {errsock.Message} Detail: {errsock.StackTrace}");
                    Multiker.HibaNaplozas(pc, $"{errsock.GetType().Name} Message : {errsock.Message}");
                    if (++resolvattempt <= 5)
                    {
                        Thread.Sleep(10000);
                    }
                    else
                    {
                        MultiDebug.WriteError("A program végzetes kapcsolódási hiba miatt leáll.");
                        return;
                    }
                }
                catch (Exception err)
                {
                    MultiDebug.WriteException(err);
                    Multiker.MultikerHibaNaplozas(tulajdonos, $"program:213: {err.GetType().Name} Message : {err.Message} Detail: {err.StackTrace}");
                    Multiker.HibaNaplozas(pc, $"{err.GetType().Name} Message : {err.Message}");
                    return;
                }
            }
            while(!connected);

            MultiDebug.WriteInfo("A program elindult");
            Console.WriteLine("A program elindult");
      
            // The interval check multiplies RepeatTimer by 1000 against a millisecond counter, so
            // it is used as seconds.
            NavParameter navpar = new NavParameter(pc);   
            MuveletekFuttatasa();                 
            int time = 0;
            // Runs forever. With RepeatTimer 300, the batch reruns after 10 sleeps (300000 ms).
            // With RepeatTimer 45, it reruns only after 2 sleeps (60000 ms), because the period
            // rounds up to a multiple of 30 seconds.
            while (true)
            {
                try
                {
                    Console.WriteLine("Jelenlét jelző futtatása...");
                    Multiker.OnlineSzamlaKuldoProgramMukodesJelzo(pc);
                }
                catch (Exception err)
                {
                    LogException(err);
                }

                Thread.Sleep(30000);
                // Only sleep time is counted, so time spent in the heartbeat or the batch
                // stretches the real interval.
                time += 30000;

                if (time >= navpar.RepeatTimer * 1000)
                {
                    MuveletekFuttatasa();
                    // The counter resets after each batch whether or not the batch actually ran,
                    // including when a run was found in progress.
                    time = 0;
                }
            }            
        }
    }
}
