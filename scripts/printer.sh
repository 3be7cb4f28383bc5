#!/usr/bin/env bash
# A printer for the receipts: CUPS with the cups-pdf driver, printer "Kvittering" writing PDF files
# (to ~/PDF). Starts CUPS when it is not running.
set -euo pipefail
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
if ! lpstat -p Kvittering >/dev/null 2>&1; then
    lpadmin -p Kvittering -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_noopt.ppd 2>/dev/null
    lpadmin -d Kvittering
fi
