using System;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Common.Security;

namespace Dalvatro.SYSADEX.Licenses.Client
{
    public class LicenseManager
    {
        private ILicenseValidator ioValidator;

        /// <summary>Construtor da Classe. Controla a Inicialização de um Módulo de Licença</summary>
        /// <param name="asValidator">Nome da Classe Validadora de Licença</param>
        public LicenseManager(string asValidator)
        {
            ioValidator = CreateValidator(asValidator);
        }

        private ILicenseValidator CreateValidator(string asValidator)
        {
            try
            {
                // Type.GetType needs an assembly-qualified name for types outside the calling
                // assembly and mscorlib. A null or unknown name, a missing parameterless
                // constructor, or a type that is not an ILicenseValidator all end up as
                // InvalidLicenseException.
                return (ILicenseValidator)Activator.CreateInstance(Type.GetType(asValidator));
            }
            catch
            {
                throw new InvalidLicenseException("O Validador de Licenças informado não é válido. Contacte o Administrador do Sistema.");
            }
        }

        /// <summary>Chama a verificação da Licença utilizando o validador selecionado.</summary>
        /// <param name="aoConfig">Configurações de Inicialização</param>
        /// <returns>LicenseInfo, com as informações da Licença</returns>
        public LicenseInfo Check(PropertyList aoConfig)
        {
            if(ioValidator == null)
                throw new InvalidLicenseException("É necessário informar os dados da Licença. Contacte o Administrador do Sistema.");

            // The result depends entirely on the validator. This method adds no checks of its own.
            return ioValidator.CheckLicense(aoConfig);
        }
    }
}
