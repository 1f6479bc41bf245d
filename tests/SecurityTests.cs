/*
 * Checks transaction resource managers, the SQL Server mail parameter builder, the cryptography
 * helpers and the license checks. Resource managers are created inside a TransactionScope and no
 * other call joins them to it, yet they receive the two-phase events; the test logs AtPrepare,
 * AtCommit and AtRollback into one string and checks their order. The mail and license tests
 * mostly check refusals: a message without recipients, copy control without CopyInfo or with a
 * short key, and license data that is missing or unreadable.
 */
using System;
using System.Reflection;
using System.Transactions;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Common.Mail;
using Dalvatro.SYSADEX.Common.Security;
using Dalvatro.SYSADEX.Data;
using Dalvatro.SYSADEX.Licenses.Client;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests
{
    public class ResourceManagerTests
    {
        [Fact]
        public void ParticipantsAreToldToCommitOrRollBack()
        {
            string log = "";
            using (var scope = new TransactionScope())
            {
                var first = new VolatileResourceManager<string>("first");
                var second = new DurableResourceManager<string>("second");
                foreach (var rm in new AbstractResourceManager<string>[] { first, second })
                {
                    // The log shows that r prints as the name given to the constructor, so
                    // "first:prepare" comes from the volatile manager.
                    rm.AtPrepare += (r, e) => log += r + ":prepare;";
                    rm.AtCommit += (r, e) => log += r + ":commit;";
                }
                // Complete only marks success; prepare and commit run when the scope is disposed
                // at the end of the using block, which is why the log is checked after it.
                scope.Complete();
            }
            // StartsWith requires both prepares before any commit; the order of the two commits is
            // not fixed, so each is checked with Contains.
            Assert.StartsWith("first:prepare;second:prepare;", log);
            Assert.Contains("first:commit;", log);
            Assert.Contains("second:commit;", log);

            log = "";
            Assert.Throws<TransactionAbortedException>(() =>
            {
                using (var scope = new TransactionScope())
                {
                    var refuses = new VolatileResourceManager<string>("refuses");
                    // DoNotSendDone with a reason refuses the prepare; the transaction aborts and
                    // disposing the scope throws TransactionAbortedException.
                    refuses.AtPrepare += (r, e) => e.DoNotSendDone("not ready");
                    var other = new VolatileResourceManager<string>("other");
                    other.AtRollback += (r, e) => log += r + ":rollback;";
                    scope.Complete();
                }
            });
            // The log was reset before this scope, so the only entry is the rollback sent to the
            // other participant; the refusing manager has no rollback handler.
            Assert.Equal("other:rollback;", log);

            // Alone in the transaction, a participant commits in one phase; when its commit fails,
            // the transaction is aborted.
            Assert.Throws<TransactionAbortedException>(() =>
            {
                using (var scope = new TransactionScope())
                {
                    var alone = new VolatileResourceManager<string>("alone");
                    // With a single participant, the exception thrown from its commit handler
                    // still surfaces as TransactionAbortedException when the scope is disposed.
                    alone.AtCommit += (r, e) => { throw new InvalidOperationException("disk full"); };
                    scope.Complete();
                }
            });
        }
    }

    public class MailTests
    {
        [Fact]
        public void BuildsAnXpSendmailCallAndRefusesAMessageWithoutRecipients()
        {
            var message = new MSSQLMailMessage();
            message.Subject = "Relatório";
            message.Body = "O documento d'Ana foi assinado";
            message.To.Add("ana@example.com");
            message.To.Add("bia@example.com");
            message.Query = new MSSQLMailQuery("SELECT 1");
            message.Query.AttachResults = true;
            message.Query.ShowHeader = false;
            // OleDb, which the client reaches SQL Server through, is not implemented on Mono (even
            // its finalizer throws): the call is built by a client whose constructor did not run.
            var client = (MSSQLClient)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MSSQLClient));

            // ConvertMessageToParms is private and is reached by reflection; it returns the
            // named-parameter text of the xp_sendmail call.
            string call = (string)typeof(MSSQLClient).GetMethod("ConvertMessageToParms", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(client, new object[] { message });

            // The apostrophe in the body is doubled as in a T-SQL string literal, and @message
            // comes first, followed by @subject.
            Assert.StartsWith("@message = 'O documento d''Ana foi assinado',@subject = 'Relatório'", call);
            // Recipients are joined with ";" into one quoted parameter.
            Assert.Contains(",@recipients = 'ana@example.com;bia@example.com'", call);
            Assert.Contains(",@query = 'SELECT 1'", call);
            Assert.Contains(",@attach_results = 'TRUE'", call);
            // Boolean options are written as 'TRUE'; ShowHeader set to false is written as
            // @no_header = 'TRUE'.
            Assert.Contains(",@no_header = 'TRUE'", call);

            // The refusal comes from the empty recipient list, and it is raised even by a client
            // whose constructor never ran.
            var empty = Assert.Throws<SYSADEXException>(() => client.Send(new MSSQLMailMessage()));
            Assert.Equal("A mensagem está sem destinatários!", empty.Message);
        }
    }

    public class CryptographyTests
    {
        [Fact]
        public void EncryptsHashesAndEncodesRoundTrip()
        {
            // Encryption and decryption use separate instances built with the same two arguments,
            // so the Base64 text alone carries the cipher between them.
            var des = new DESCryptoService("12345678", "87654321");
            des.AsString = "token de upload";
            des.Encrypt();
            string cipher = des.AsBase64;
            var back = new DESCryptoService("12345678", "87654321");
            back.AsBase64 = cipher;
            back.Decrypt();
            Assert.Equal("token de upload", back.AsString);
            // Construction with a different second argument fails; the test accepts any exception
            // type.
            Assert.ThrowsAny<Exception>(() => new DESCryptoService("12345678", "<PRIVATE_KEY>"));

            // Encrypt and Decrypt are called with the same flag; the round trip is checked only
            // for that pairing.
            Assert.Equal("segredo", Password.Decrypt(Password.Encrypt("segredo", true), true));
            Assert.Equal("segredo", Password.Deserialize(Password.Serialize(new Password("segredo"))).Text);
            // ComputeHash yields 32 lowercase hex digits, while MD4 ComputeHexHash below yields
            // uppercase ones.
            Assert.Equal("9098b617171e5464c43a69093fed6963", Password.ComputeHash("abc"));

            Assert.Equal("A448017AAF21D8525FC10AE87AA6729D", MD4.Create().ComputeHexHash("abc"));
            Assert.Equal("texto", Cryptography.Decode(Cryptography.Code("texto", "chave"), "chave"));
            Assert.Equal("texto", Cryptography.FromBase64(Cryptography.ToBase64("texto")));

            // GenerateCopyControl returns text made of digits only.
            string copy = new Digest("1234").GenerateCopyControl("Empresa");
            Assert.Matches("^[0-9]+$", copy);
        }
    }

    public class LicenseTests
    {
        [Fact]
        public void CopyControlAndLicencesRefuseWhatIsMissingOrInvalid()
        {
            // Without CopyInfo, Configure throws a plain Exception whose message names the missing
            // option.
            var noInfo = Assert.Throws<Exception>(() => CopyControl.Configure(new CopyControlOptions { ControlKey = "1234567", EncryptKey = "chave" }));
            Assert.Contains("CopyInfo", noInfo.Message);
            // A two-character ControlKey is refused with ArgumentException, while the
            // seven-character key used around it is accepted.
            Assert.Throws<ArgumentException>(() => CopyControl.Configure(new CopyControlOptions { ControlKey = "12", EncryptKey = "chave", CopyInfo = "x" }));

            // Base64 text that is not copy information is accepted by Configure, but the copy is
            // not valid and Check throws.
            var copy = CopyControl.Configure(new CopyControlOptions { ControlKey = "1234567", EncryptKey = "chave", CopyInfo = Cryptography.ToBase64("não é uma cópia") });
            Assert.False(copy.IsValid);
            Assert.Throws<InvalidLicenseException>(() => copy.Check());

            var validator = new ExpirationLicenseValidator();
            // An empty list gives Error status with a message saying the license data was not
            // given.
            var missing = validator.CheckLicense(new PropertyList());
            Assert.Equal(LicenseStatus.Error, missing.Status);
            Assert.Equal("Dados da licença não informados!", missing.Messages[0]);
            var invalid = new PropertyList();
            // CopyInfo that is present but unreadable gets a different message, so the validator
            // tells missing data from invalid data.
            invalid.Add("CopyInfo", "bm8=");
            Assert.Equal("Informações de licença inválidas!", validator.CheckLicense(invalid).Messages[0]);

            // Naming a validator that cannot be found makes the constructor throw
            // InvalidLicenseException.
            Assert.Throws<InvalidLicenseException>(() => new LicenseManager("No.Such.Validator"));
        }
    }
}
