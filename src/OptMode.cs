/*
 * The three profiles that the OTIMIZAR page offers.
 */
internal enum OptMode
{
    Leve,
    Jogos,
    Mist
}
