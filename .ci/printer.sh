#!/bin/bash
# Impressora PDF do CUPS para os testes de impressão (GridImprimir, GridImprimirSSDBGRID).
# Rodar como root depois de `apt-get install cups printer-driver-cups-pdf`: inicia o cupsd
# e adiciona a impressora "PDF" (backend cups-pdf), padrão do sistema.
# Os PDFs vão para /var/spool/cups-pdf/<usuário> (como root: /var/spool/cups-pdf/root).
set -euo pipefail

SAIDA=/var/spool/cups-pdf

# Pasta de saída fixa, para qualquer usuário (o padrão do Debian é ${HOME}/PDF)
sed -i -e 's|^#\?Out .*|Out '"$SAIDA"'/${USER}|' /etc/cups/cups-pdf.conf
grep -q "^Out $SAIDA/" /etc/cups/cups-pdf.conf || echo "Out $SAIDA/\${USER}" >> /etc/cups/cups-pdf.conf
mkdir -p "$SAIDA"

# cupsd (sem systemd): sobe em segundo plano, se ainda não estiver rodando
mkdir -p /run/cups
pgrep -x cupsd > /dev/null || cupsd
for i in $(seq 1 30); do
    lpstat -r 2>/dev/null | grep -q "is running" && break
    sleep 1
done
lpstat -r

# Fila sem filtros (raw): o PostScript do Mono já vem na orientação pedida, e o pstops do CUPS
# giraria da 2ª página em diante a impressão em paisagem (o Mono manda a opção "landscape").
lpadmin -p PDF -E -v cups-pdf:/ -m raw 2>&1 | grep -v "deprecated" || true
lpadmin -d PDF
cupsenable PDF
cupsaccept PDF
lpstat -p PDF -d
echo "PDFs da impressora PDF em $SAIDA/\$USER"
