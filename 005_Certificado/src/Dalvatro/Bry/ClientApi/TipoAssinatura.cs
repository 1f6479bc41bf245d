namespace Dalvatro.Bry.ClientApi
{
    /// <summary>
    /// What a diploma signature covers: an element of the diploma (and whether the signer is a
    /// legal person, PJ) or the whole document.
    /// </summary>
    public enum TipoAssinatura
    {
        XADES_B,
        DADOSDIPLOMA,
        DADOSDIPLOMA_POR_DECISAO_JUDICIAL,
        DADOSDIPLOMAPJ,
        DADOSDIPLOMAPJ_POR_DECISAO_JUDICIAL,
        REGISTRO,
        REGISTRO_POR_DECISAO_JUDICIAL,
        DOCUMENTO_DIGITAL_PF
    }
}
